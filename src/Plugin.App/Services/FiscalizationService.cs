/*
 * Keeps fiscal sale responses in an in-memory cache keyed by order id. Every ten seconds it writes
 * them into the matching order's external data and then drops them from the cache. Lookups read
 * the cache first and fall back to the order's stored external data, so a response can be read
 * both before and after it is written. The same fiscal data is used to build receipt markup and
 * refund requests that quote the original receipt. Session open and close go straight to the
 * communicator client, which is resolved again whenever its configuration changes.
 */
using Autofac;
using DynamicData;
using Plugin.App.Extensions;
using Plugin.App.Interfaces;
using Plugin.App.Models;
using ReactiveUI;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Print;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Editors;
using Serilog;
using Plugin.Sdk.Extensions;
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using UniversalCommunicatorClientLibrary;
using UniversalCommunicatorClientLibrary.Models;

namespace Plugin.App.Services
{
    public class FiscalizationService : IFiscalizationService, IDisposable
    {
        /// <summary>
        /// Every dependency is resolved once here, except the communicator client, which the
        /// configuration subscription below can replace later.
        /// </summary>
        public FiscalizationService(ILifetimeScope lifetimeScope)
        {
            _logger = lifetimeScope.Resolve<ILogger>();
            _operationService = lifetimeScope.Resolve<IOperationService>();
            _credentials = lifetimeScope.Resolve<ICredentials>();
            _communicatorClient = lifetimeScope.Resolve<IUniversalCommunicatorClient>();
            _orderConverter = lifetimeScope.Resolve<IOrderConverter>();

            // Changes are throttled by one second, so a burst of edits leads to a single new
            // resolve. Null notifications are ignored, and the subscription lives until
            // _disposable is disposed.
            lifetimeScope
                .Resolve<UniversalCommunicatorPluginConfigurationService>()
                .Changed
                .Throttle(TimeSpan.FromSeconds(1))
                .WhereNotNull()
                .Subscribe(_ => _communicatorClient = lifetimeScope.Resolve<IUniversalCommunicatorClient>())
                .DisposeWith(_disposable);

            // Each tick runs one pass that moves pending responses into orders. The token comes
            // from _tokenSource, so a pass returns at once if it has been cancelled.
            Observable
                .Interval(TimeSpan.FromSeconds(10))
                .Subscribe(async _ => await AddedInfoToOrder(_tokenSource.Token))
                .DisposeWith(_disposable);
        }

        #region public methods

        /// <summary>
        /// Returns null when the order has no stored response, and also after any logged exception.
        /// Callers therefore cannot tell "not fiscalized" apart from "lookup failed".
        /// </summary>
        public SaleResponseInfo GetFiscalInfo(Guid orderId)
        {
            try
            {
                // Responses that are still pending take priority, because they are not yet in the
                // order's external data.
                var saleData = _saleResponseCache.Items?.FirstOrDefault(q => q.Order == orderId);
                if (saleData != null)
                {
                    return saleData.ExternalData.JsonToObject<SaleResponseInfo>();
                }

                // An unknown id becomes an ArgumentNullException. The catch below turns it into a
                // logged null result instead of letting it escape.
                var order = _operationService.GetOrderById(orderId) ?? throw new ArgumentNullException(
                                "orderId",
                                $"Не удалось найти запрашиваемый заказ с id - {orderId}"
                            );
                // The data is read under the same key that the timer pass writes with,
                // ExternalDataUCKey.
                var externalData =
                    _operationService.TryGetOrderExternalDataByKey(order, GeneralConstantsService.ExternalDataUCKey);
                return externalData?.JsonToObject<SaleResponseInfo>();
            }
            catch (ArgumentNullException ex)
            {
                _logger?.Information(ex, "[Error] При запросе данных фискализация для заказа произошел сбой {0}",
                    ex.Message);
            }
            catch (Exception ex)
            {
                _logger?.Information(ex, "[Error] При запросе данных фискализация для заказа произошел не предвиденный сбой {0}",
                    ex.Message);
            }

            return null;
        }

        /// <summary>
        /// The cache is keyed by info.Order, so a second response for the same order replaces the
        /// first one while it is still pending.
        /// </summary>
        public void AddFiscalInfo(SendExternalData info)
        {
            _saleResponseCache.AddOrUpdate(info);
        }

        /// <summary>
        /// Builds printable markup: a heading, label and value rows for the register version,
        /// terminal serial, receipt number, fiscal sign and time, and then a QR code of the receipt
        /// URL.
        /// </summary>
        public Document GetFiscalData(SaleResponseInfo fiscalData, string cashNumber)
        {
            var document = new Document();

            document.Markup = new XElement("left");
            document.Markup.Add(new XElement("left", "Фискальная информация"));
            document.Markup.Add(new XElement("pair", new XAttribute("left", "Номер версии ВК"),
                new XAttribute("right", cashNumber)));
            document.Markup.Add(new XElement("pair", new XAttribute("left", "Серийный номер ФМ"),
                new XAttribute("right", fiscalData.TerminalId)));
            document.Markup.Add(new XElement("pair", new XAttribute("left", "Номер чека"),
                new XAttribute("right", "№ " + fiscalData.ReceiptSeq)));
            document.Markup.Add(new XElement("pair", new XAttribute("left", "Фискальный признак"),
                new XAttribute("right", fiscalData.FiscalSign)));
            // The response time must be exactly fourteen digits in yyyyMMddHHmmss form, and it is
            // printed as dd.MM.yyyy HH:mm:ss. Any other shape makes ParseExact throw, and this
            // method does not catch that.
            document.Markup.Add(new XElement("pair", new XAttribute("left", "Дата и время"),
                new XAttribute("right", DateTime.ParseExact(fiscalData.DateTime, "yyyyMMddHHmmss",
                    System.Globalization.CultureInfo.CurrentCulture).ToString("dd.MM.yyyy HH:mm:ss"))));
            document.Markup.Add(new XElement("qrcode", new XAttribute("size", "normal"),
                new XAttribute("correction", "medium"), fiscalData.QrCodeURL));

            return document;
        }

        /// <summary>
        /// Produces a centered QR code whose query string carries the order and organization ids as
        /// given.
        /// </summary>
        public Document GetFeedbackQR(string orderId, string organizationId)
        {
            var uri = new UriBuilder("https://feedback.example/qr")
            {
                Query = $"orderId={orderId}&organizationId={organizationId}"
            }.Uri;

            var document = new Document();
            document.Markup = new XElement("center");
            document.Markup.Add(new XElement("qrcode", new XAttribute("size", "normal"),
                new XAttribute("correction", "medium"), uri.ToString()));

            return document;
        }

        /// <summary>
        /// Returns true when the order has no fiscal response, because there is nothing to refund
        /// and the caller can go on. Otherwise the request copies company, staff and pin-pad
        /// settings from a freshly converted sale request and adds the original receipt details.
        /// </summary>
        public bool TryRefundOrder(ref IOrder order)
        {
            try
            {
                var fiscalInfo = GetFiscalInfo(order.Id);
                if (fiscalInfo == null)
                {
                    return true;
                }

                var saleRequest = _orderConverter.GetSaleRequest(ref order, false);

                var req = new RefundSaleRequest
                {
                    CompanyAddress = saleRequest.CompanyAddress,
                    CompanyInn = saleRequest.CompanyInn,
                    CompanyName = saleRequest.CompanyName,
                    ExtraInfo = saleRequest.ExtraInfo,
                    SaleParams = saleRequest.SaleParams,
                    StaffName = saleRequest.StaffName,
                    UsePinPad = saleRequest.UsePinPad,
                    PinPadType = saleRequest.PinPadType,
                    PrinterSize = saleRequest.PrinterSize,
                    Information = new RefundInformation
                    {
                        DateTime = fiscalInfo.DateTime,
                        FiscalSign = fiscalInfo.FiscalSign,
                        ReceiptSeq = fiscalInfo.ReceiptSeq,
                        TerminalId = fiscalInfo.TerminalId
                    }
                };
                // The card and cash amounts come from the stored fiscal response, not from the
                // converted order, so the refund matches what was actually received.
                req.SaleParams.ReceivedCard = fiscalInfo.ReceivedCard;
                req.SaleParams.ReceivedCash = fiscalInfo.ReceivedCash;

                // A false result is reported to the user for two minutes and turned into a false
                // return. Any exception is handled the same way, with its message shown.
                var result = _communicatorClient.Refund(req);
                if (result)
                {
                    _logger?.Information("Для заказа {Num}:{Id} успешно выполнен возврат", order.Number, order.Id);

                    _operationService.AddNotificationMessage("Возврат успешно выполнен",
                        TimeSpan.FromSeconds(15));

                    return true;
                }

                _logger?.Information("Не удалось выполнить возврат для заказа {Num}:{Id}", order.Number,
                    order.Id);

                _operationService.AddErrorMessage(
                    "Не удалось выполнить возврат, проверьте доступность ФР", TimeSpan.FromMinutes(2));

                return false;
            }
            catch (ArgumentNullException ex)
            {
                _operationService.AddErrorMessage(ex.Message, TimeSpan.FromMinutes(2));
                _logger?.Error(ex, "process fiscalization return exception");
                return false;
            }
            catch (Exception ex)
            {
                _operationService.AddErrorMessage(ex.Message, TimeSpan.FromMinutes(2));
                _logger?.Error(ex, "process fiscalization return exception");
                return false;
            }
        }

        /// <summary>
        /// On success it shows a notification for 20 seconds and returns true. On failure it shows
        /// an error for the same time, logs it and returns false.
        /// </summary>
        public bool CloseFiscalSession()
        {
            if (_communicatorClient.CloseZReport())
            {
                _operationService.AddNotificationMessage("Смена успешно закрыта", GeneralConstantsService.ProjectName,
                    TimeSpan.FromSeconds(20));
                return true;
            }

            _operationService.AddErrorMessage("Произошел сбой при закрытии смены",
                GeneralConstantsService.ProjectName, TimeSpan.FromSeconds(20));
            _logger?.Error("Произошел сбой при закрытии смены");
            return false;
        }

        /// <summary>
        /// Same pattern as closing: notify for 20 seconds and return true on success, or show an
        /// error, log it and return false.
        /// </summary>
        public bool OpenFiscalSession()
        {
            if (_communicatorClient.OpenZReport())
            {
                _operationService.AddNotificationMessage("Смена успешно открыта", GeneralConstantsService.ProjectName,
                    TimeSpan.FromSeconds(20));
                return true;
            }

            _operationService.AddErrorMessage("Произошел сбой при открытии смены",
                GeneralConstantsService.ProjectName, TimeSpan.FromSeconds(20));
            _logger?.Error("Произошел сбой при открытии смены");
            return false;
        }

        #endregion

        #region private methods

        /// <summary>
        /// Each cached response is handled on its own. If its order is missing or the write throws,
        /// the entry stays in the cache and is tried again on the next ten-second tick. The outer
        /// catch logs anything thrown outside the per-item handling.
        /// </summary>
        private async Task AddedInfoToOrder(CancellationToken cancellationToken)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                return;
            }

            try
            {
                var saleData = _saleResponseCache.Items;
                foreach (var data in saleData)
                {
                    IOrder order = null;
                    try
                    {
                        order = _operationService.GetOrderById(data.Order) ?? throw new ArgumentNullException(
                                    "order",
                                    $"Не удалось найти запрашиваемый заказ по OrderId {data.Order}"
                                );
                        // Deleted orders get no external data, but their entry is still removed
                        // below, so they are not retried forever.
                        if (order.Status != OrderStatus.Deleted)
                        {
                            // Each response uses its own edit session, submitted with the plugin's
                            // credentials, so one failing order does not undo the others.
                            var editSession = PluginContext.Operations.CreateEditSession();
                            editSession.AddOrderExternalData(data.Key, data.ExternalData, false, order);
                            editSession.SubmitChanges(_credentials);
                        }

                        // This is reached only after a successful submit or a skipped deleted
                        // order.
                        _saleResponseCache.Remove(data);
                    }
                    catch (ArgumentNullException errorArgumentNullException)
                    {
                        _logger?.Information(errorArgumentNullException,
                            "При попытки записи данных фискализации произошел сбой: {0}",
                            errorArgumentNullException?.Message);
                    }
                    catch (Exception e)
                    {
                        _logger?.Information(e,
                            "При попытки записи данных фискализации в заказ [{0}:{1}] произошел сбой: {2}",
                            order?.Number, order?.Id, e.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger?.Information(ex, "При выполнении метода AddedInfoToOrder произошел сбой:\r\n" + ex.Message);
            }
        }

        #endregion

        /// <summary>
        /// Disposes the pending cache and both constructor subscriptions, which stops the timer and
        /// the client re-resolve.
        /// </summary>
        public void Dispose()
        {
            _saleResponseCache?.Dispose();
            _disposable?.Dispose();
            GC.SuppressFinalize(this);
        }

        #region private fields

        private readonly ILogger _logger;
        private readonly IOperationService _operationService;
        private readonly ICredentials _credentials;
        private readonly IOrderConverter _orderConverter;
        private readonly CancellationTokenSource _tokenSource = new CancellationTokenSource();
        private readonly CompositeDisposable _disposable = new CompositeDisposable();

        /// <summary>
        /// Keyed by order id, so at most one pending response per order exists.
        /// </summary>
        private readonly SourceCache<SendExternalData, Guid> _saleResponseCache =
            new SourceCache<SendExternalData, Guid>(x => x.Order);

        /// <summary>
        /// Not readonly, because the configuration subscription swaps in a newly resolved client.
        /// </summary>
        private IUniversalCommunicatorClient _communicatorClient;

        #endregion
    }
}
