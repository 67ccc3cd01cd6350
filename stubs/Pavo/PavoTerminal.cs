// Pavo kart terminalinin yerine geçen taklit: yalnızca http://127.0.0.1:4567/ adresinde dinleyen küçük bir
// HttpListener sunucusu; bir test ya da örnek başlatır ve durdurur. Ödeme cihazı olarak varsayılan cevabı
// "ödenmedi"dir; ödemeyi yalnızca bir testin kendi çağrısı ApprovePayments ile onaylatabilir.
namespace Pavo
{
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Text;
    using System.Threading.Tasks;

    public class PavoTerminal : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly List<decimal> _approvedAmounts = new List<decimal>();
        private readonly string _serialNumber;
        private readonly string _fingerprint;

        public PavoTerminal(string serialNumber, string fingerprint)
        {
            _serialNumber = serialNumber;
            _fingerprint = fingerprint;
            _listener.Prefixes.Add("http://127.0.0.1:4567/");
        }

        public bool ApprovePayments { get; set; }
        // Müşterinin kartı okutana kadar geçen süre; ödeme cevabı bu kadar bekletilir.
        public TimeSpan CardReadDelay { get; set; }
        public JObject LastPayment { get; private set; }

        public void Start()
        {
            _listener.Start();
            Task.Run(Listen);
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private async Task Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                Answer(context);
            }
        }

        private void Answer(HttpListenerContext context)
        {
            JObject request;
            using (var reader = new StreamReader(context.Request.InputStream))
            {
                request = JObject.Parse(reader.ReadToEnd());
            }
            var handle = (JObject)request["TransactionHandle"];
            var response = new JObject
            {
                ["HasAbondon"] = false,
                ["HasError"] = false,
                ["Message"] = "",
                ["TransactionHandle"] = new JObject
                {
                    ["SerialNumber"] = _serialNumber,
                    ["Fingerprint"] = _fingerprint,
                    ["TransactionDate"] = handle["TransactionDate"],
                    ["TransactionSequence"] = handle["TransactionSequence"]
                }
            };

            switch (context.Request.Url.AbsolutePath)
            {
                case "/GetDeviceInfo":
                    break;
                case "/Pairing":
                    if ((string)handle["SerialNumber"] != _serialNumber || (string)handle["Fingerprint"] != _fingerprint)
                    {
                        response["HasError"] = true;
                        response["Message"] = "Eşleşme reddedildi: seri numarası veya parmak izi uyuşmuyor";
                    }
                    break;
                case "/StartPayment":
                    LastPayment = (JObject)request["Payment"];
                    System.Threading.Thread.Sleep(CardReadDelay);
                    if (ApprovePayments)
                    {
                        _approvedAmounts.Add((decimal)LastPayment["Amount"]);
                    }
                    else
                    {
                        response["HasError"] = true;
                        response["Message"] = "Ödeme onaylanmadı";
                    }
                    response["Data"] = new JObject { ["isSuccessful"] = ApprovePayments };
                    break;
                case "/AbortCurrentPayment":
                    response["Message"] = "İşlem iptal edildi";
                    break;
                case "/PerformEOD":
                    response["Data"] = new JObject
                    {
                        ["gunSonu"] = $"{_approvedAmounts.Count} işlem, toplam {_approvedAmounts.Sum().ToString(CultureInfo.InvariantCulture)} TRY"
                    };
                    _approvedAmounts.Clear();
                    break;
                default:
                    context.Response.StatusCode = 404;
                    context.Response.Close();
                    return;
            }

            var body = Encoding.UTF8.GetBytes(response.ToString());
            context.Response.ContentType = "application/json";
            context.Response.KeepAlive = false;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }
    }
}
