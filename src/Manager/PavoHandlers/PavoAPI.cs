/*
 * Data-transfer classes for the terminal's JSON HTTP API, with one request/response pair per
 * endpoint, serialized and parsed with Newtonsoft.Json by PavoHandlers. Property names are sent
 * exactly as written, so their mixed casing is what the device receives. When parsing, Newtonsoft
 * matches names without regard to case. Every request and response here carries a
 * TransactionHandle, which holds the device identity and the sequence number that PavoHandlers
 * caches and advances.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Sockets;
using System.Net.NetworkInformation;

namespace Manager.PavoHandlers
{
    #region JSON Mesaj Sınıfları


    #region GetDeviceInfo İşlemi

    /// <summary>
    /// Sent both to probe a candidate address during discovery and to fetch device details. The
    /// flags ask the device to report its serial number and fingerprint.
    /// </summary>
    public class GetDeviceInfoRequest
    {
        public DeviceInfo DeviceInfo { get; set; }
        public TransactionHandle TransactionHandle { get; set; }
    }
    public class DeviceInfo
    {
        public DeviceInfoAdditionalInfo AdditionalInfo { get; set; }
    }

    public class DeviceInfoAdditionalInfo
    {
        public bool serialNumber { get; set; }
        public bool fingerPrint { get; set; }
        public bool listTerminals { get; set; }
    }

    /// <summary>
    /// PavoHandlers reads only TransactionHandle from this reply, taking SerialNumber and
    /// Fingerprint from it. The status fields are left for callers.
    /// </summary>
    public class GetDeviceInfoResponse
    {
        public bool HasAbondon { get; set; }
        public bool HasError { get; set; }
        public string Message { get; set; }
        public TransactionHandle TransactionHandle { get; set; }
    }

    #endregion

    #region Pairing İşlemi

    /// <summary>
    /// Carries nothing but the TransactionHandle, which holds the cached serial number and
    /// fingerprint.
    /// </summary>
    public class PairingRequest
    {
        public TransactionHandle TransactionHandle { get; set; }
    }

    public class PairingResponse
    {
        public bool HasAbondon { get; set; }
        public bool HasError { get; set; }
        public string Message { get; set; }
        public TransactionHandle TransactionHandle { get; set; }
    }

    #endregion

    #region PerformEOD İşlemi

    /// <summary>
    /// Wraps the end-of-day receipt options one level deep under PerformEOD.AdditionalInfo.
    /// </summary>
    public class PerformEODRequest
    {
        public PerformEOD PerformEOD { get; set; }
        public TransactionHandle TransactionHandle { get; set; }
    }
    public class PerformEOD
    {
        public AdditionalInfo AdditionalInfo { get; set; }
    }

    /// <summary>
    /// Receipt options for end of day only; PaymentAdditionalInfo is the payment-side counterpart.
    /// receiptWidth is text such as "58mm", and PavoHandlers sends both unmask lengths as 4.
    /// </summary>
    public class AdditionalInfo
    {
        public bool print { get; set; }
        public bool receiptImage { get; set; }

        public bool useSummary { get; set; }
        public bool customerReceiptImageEnabled { get; set; }
        public bool merchantReceiptImageEnabled { get; set; }
        public string receiptWidth { get; set; }
        public int headUnmaskLength { get; set; }
        public int tailUnmaskLength { get; set; }
    }


    /// <summary>
    /// Data stays null when the reply has no such member, so check it before reading.
    /// </summary>
    public class PerformEODResponse
    {
        public bool HasAbondon { get; set; }
        public bool HasError { get; set; }
        public string Message { get; set; }
        public TransactionHandle TransactionHandle { get; set; }
        public PerformEODData Data { get; set; }
    }
    /// <summary>
    /// Both values are kept as the strings received; nothing in this code parses them further.
    /// </summary>
    public class PerformEODData
    {
        public string gunSonu { get; set; }

        public string eodImage { get; set; }
    }

    #endregion

    #region StartPayment İşlemi

    public class StartPaymentRequest
    {
        public TransactionHandle TransactionHandle { get; set; }
        public Payment Payment { get; set; }
    }


    /// <summary>
    /// Amount is decimal, but PavoHandlers fills it from an int price. SelectedSlots names reader
    /// slots such as "qr", "rf" or "icc".
    /// </summary>
    public class Payment
    {

        public decimal Amount { get; set; }
        public int installmentCount { get; set; }
        public decimal puan { get; set; }
        public string CurrencyCode { get; set; } // TRY
        public string[] SelectedSlots { get; set; }
        public int CardReadTimeout { get; set; }
        public bool AllowDismissCardRead { get; set; }
        public PaymentAdditionalInfo AdditionalInfo { get; set; }
    }

    /// <summary>
    /// Print and receipt-image switches plus slip text. header, footer and the list entries are
    /// free text chosen by the caller.
    /// </summary>
    public class PaymentAdditionalInfo
    {
        public bool print { get; set; }
        public bool receiptImage { get; set; }
        public bool isResponseBeforePrintEnabled { get; set; }
        public bool isCustomerReceiptPrintEnabled { get; set; }
        public bool isMerchantReceiptPrintEnabled { get; set; }
        public bool customerReceiptImageEnabled { get; set; }
        public bool merchantReceiptImageEnabled { get; set; }
        public string receiptWidth { get; set; }
        public int headUnmaskLength { get; set; }
        public int tailUnmaskLength { get; set; }

        public string header { get; set; }
        public string footer { get; set; }
        public List<SlipExtraInfo> list { get; set; }
      
    }

    /// <summary>
    /// One name/value line of extra slip text, e.g. name "Menu:" with the caller's menu string.
    /// </summary>
    public class SlipExtraInfo
    {
        public string name { get; set; }
        public string value { get; set; }
    }

    public class StartPaymentResponse
    {
        public bool HasAbondon { get; set; }
        public bool HasError { get; set; }
        public string Message { get; set; }
        public TransactionHandle TransactionHandle { get; set; }
        public StartPaymentData Data { get; set; }
    }
    /// <summary>
    /// Only read from replies. cardType arrives as a number, with cardTypeText alongside it.
    /// </summary>
    public class StartPaymentData
    {
        public int id { get; set; }
        public string batchNo { get; set; }
        public bool isSuccessful { get; set; }
        public string cardNo { get; set; }
        public int cardType { get; set; }
        public string cardTypeText { get; set; }
        public string cardReaderSlotText { get; set; }
        public string merchant { get; set; }
        public string createDate { get; set; }
        public string acquirerId { get; set; }
        public string authorizationCode { get; set; }
        public string retrievalReferenceNo { get; set; }
        public string customerReceiptImage { get; set; }
        public string merchantReceiptImage { get; set; }
    }

    #endregion

    #region AbortCurrentPayment İşlemi



    /// <summary>
    /// Like Pairing, the abort request is identified only by its TransactionHandle.
    /// </summary>
    public class AbortCurrentPaymentRequest
    {
        public TransactionHandle TransactionHandle { get; set; }
    }

    public class AbortCurrentPaymentResponse
    {
        public bool HasAbondon { get; set; }
        public bool HasError { get; set; }
        public string Message { get; set; }
        public TransactionHandle TransactionHandle { get; set; }
    }
    #endregion

    #region TransactionHandle - (GetDeviceInfo , PerformEOD)
    /// <summary>
    /// Device identity plus ordering for a single call. An unset TransactionSequence serializes as
    /// 0, the int default.
    /// </summary>
    public class TransactionHandle
    {
        public string SerialNumber { get; set; }

        /// <summary>
        /// Sent as a string; PavoHandlers formats local time as yyyy-MM-ddTHH:mm:ss.ffffff.
        /// </summary>
        public string TransactionDate { get; set; }
        /// <summary>
        /// Replies return the device's sequence; PavoHandlers sends the returned value plus one on
        /// its next call.
        /// </summary>
        public int TransactionSequence { get; set; }
        public string Fingerprint { get; set; }
    }

    #endregion

    #endregion
}
