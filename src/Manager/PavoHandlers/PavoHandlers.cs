/*
 * Talks to a payment terminal over HTTP on the local network. It finds the device by probing port
 * 4567 on hosts 1 to 254 of each local IPv4 three-octet prefix, confirms a hit with a
 * GetDeviceInfo call, and caches the URL, serial number and fingerprint in static fields. Each
 * device operation builds a request from the DTOs, stamps it with the cached identity and, for
 * most calls, the running Sequence, posts JSON, and advances Sequence from the reply. An exception
 * during a request clears the cached connection, so the next call rediscovers the device. All
 * state is static and shared by every caller.
 */
using Manager.LogHandlers;
using MethodDecorator.Fody.Interfaces;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Manager.PavoHandlers
{
    // Uygulama Sınıfı
    public static class PavoHandlers
    {
        // --- CONFIGURATION ---

        // Bulunan cihazın tam URL'si. (Örn: "http://192.168.2.36:4567")
        private static string baseUrl = "";

        // Doluysa ağ arayüzleri yerine yalnızca bu subnet taranır. (Örn: "192.168.2.")
        public static string SubnetPrefix { get; set; } = null;

        // Cache'lenmiş cihaz bilgileri
        public static string DeviceSerialNumber { get; set; } = null;
        /// <summary>
        /// Filled together with DeviceSerialNumber when a GetDeviceInfo verification succeeds. The
        /// pairing, end-of-day, payment and abort calls rerun discovery if either value is empty.
        /// </summary>
        private static string DeviceFingerprint { get; set; } = null;
        /// <summary>
        /// The next TransactionSequence to send. Every reply carrying a TransactionHandle sets it
        /// to that reply's sequence plus one, so a reply with 7 makes the next request send 8.
        /// </summary>
        private static int Sequence { get; set; } = 1;

        // Tekil HttpClient (Performans için)
        private static readonly HttpClient _httpClient = new HttpClient
        {
            Timeout = TimeSpan.FromSeconds(10)
        };

        // Ödeme ve gün sonu gibi uzun süren istekler için; süreyi her çağrının kendi CancellationToken'ı belirler
        private static readonly HttpClient _longHttpClient = new HttpClient
        {
            Timeout = System.Threading.Timeout.InfiniteTimeSpan
        };

        // --- YARDIMCI METODLAR ---

        public static void ResetConnection()
        {
            // Emptying baseUrl makes the next operation run AutoDiscoverPavoDeviceAsync again.
            // Sequence is not touched, so numbering continues across reconnects.
            baseUrl = "";
            DeviceSerialNumber = null;
            DeviceFingerprint = null;
        }

        /// <summary>
        /// Returns true and sets baseUrl to the first verified host. When SubnetPrefix is set, only
        /// that prefix is scanned; otherwise every prefix from GetActiveSubnets is scanned, one
        /// subnet at a time, stopping at the first hit. SubnetPrefix must end with a dot, because
        /// the host number is appended directly to it.
        /// </summary>
        public static async Task<bool> AutoDiscoverPavoDeviceAsync()
        {
            // 1. Yerel IP'leri Bul (192.168.1, 192.168.50 vb.)
            List<string> activeSubnets = string.IsNullOrEmpty(SubnetPrefix) ? GetActiveSubnets() : new List<string> { SubnetPrefix };

            // Only reachable when SubnetPrefix is unset and no up, non-loopback IPv4 interface
            // exists.
            if (activeSubnets.Count == 0)
            {
                return false;
            }

            int port = 4567;

            // 2. Her Subnet için tarama yap
            foreach (var subnet in activeSubnets)
            {
                // 1-254 arasındaki tüm IP'leri hedef al
                var tasks = new List<Task<string>>();

                for (int i = 1; i <= 254; i++)
                {
                    var targetIp = $"{subnet}{i}";
                    tasks.Add(CheckPortAndVerifyDeviceAsync(targetIp, port));
                }

                // WhenAll returns results in task order, so when several hosts answer, the lowest
                // host number is chosen. Each subnet waits for its slowest probe, which is bounded
                // by the 1.5 s connect wait plus the 2 s verify request.
                var results = await Task.WhenAll(tasks);

                // Bulunanlar arasından ilkini al
                string foundIp = results.FirstOrDefault(ip => !string.IsNullOrEmpty(ip));

                if (!string.IsNullOrEmpty(foundIp))
                {
                    // Pavo cihazı bulundu, URL formatını belirle
                    baseUrl = $"http://{foundIp}:{port}";
                    return true;
                }
            }
            return false;
        }

        private static List<string> GetActiveSubnets()
        {
            var subnets = new List<string>();
            var interfaces = NetworkInterface.GetAllNetworkInterfaces();

            foreach (var ni in interfaces)
            {
                // Sadece çalışan ve Loopback olmayan arayüzlere bak
                if (ni.OperationalStatus == OperationalStatus.Up && ni.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                {
                    foreach (var ip in ni.GetIPProperties().UnicastAddresses)
                    {
                        // Sadece IPv4 adreslerini al
                        if (ip.Address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            string ipStr = ip.Address.ToString();
                            // IP'nin son noktasından sonrasını at, sadece "192.168.2." kısmını al
                            string subnetPrefix = ipStr.Substring(0, ipStr.LastIndexOf('.') + 1);

                            if (!subnets.Contains(subnetPrefix))
                            {
                                subnets.Add(subnetPrefix);
                            }
                        }
                    }
                }
            }
            return subnets;
        }

        // Bir IP'deki portu kontrol et ve Cihaz mı diye bak
        private static async Task<string> CheckPortAndVerifyDeviceAsync(string ip, int port)
        {
            // Returns the IP only if TCP connects within 1.5 s and VerifyIsPavoDevice accepts the
            // address. In every other case, including any exception, it returns null.
            try
            {
                using (var tcpClient = new TcpClient())
                {
                    // Portu yokla (Hızlı connect)
                    var connectTask = tcpClient.ConnectAsync(ip, port);
                    var timeoutTask = Task.Delay(1500); // 1.5 sn timeout

                    var completedTask = await Task.WhenAny(connectTask, timeoutTask);

                    if (completedTask == connectTask)
                    {
                        // Awaiting the finished task rethrows a refused or failed connection; the
                        // outer catch turns that into null.
                        await connectTask;
                        // Checking the socket first avoids spending an HTTP request on a host
                        // whose port is closed.
                        if (tcpClient.Connected)
                        {
                            // Port açık, şimdi URL'yi oluştur ve Protokol testi yap
                            string tempBaseUrl = $"http://{ip}:{port}";

                            bool isPavo = await VerifyIsPavoDevice(tempBaseUrl);
                            if (isPavo)
                            {
                                return ip; // Bulduk!
                            }
                        }
                    }
                    else
                    {
                        // Timeout olduysa task'in exceptionını gözlemle (unobserved exception önlemek için)
                        connectTask.ContinueWith(t => { var ex = t.Exception; }, TaskContinuationOptions.OnlyOnFaulted);
                    }
                }
            }
            catch { }
            return null;
        }

        // Belirlenen URL'de GetDeviceInfo cevabı gelip gelmediğini kontrol et
        private static async Task<bool> VerifyIsPavoDevice(string tempUrl)
        {
            // Posts a GetDeviceInfo request with no serial number or fingerprint. Only a 2xx reply
            // whose TransactionHandle has a non-empty SerialNumber counts as a match. On a match,
            // it also stores that serial number and fingerprint, which is how discovery fills the
            // cache that later calls use.
            try
            {
                string url = tempUrl + "/GetDeviceInfo";

                var request = new GetDeviceInfoRequest
                {
                    DeviceInfo = new DeviceInfo
                    {
                        AdditionalInfo = new DeviceInfoAdditionalInfo
                        {
                            serialNumber = true,
                            fingerPrint = true,
                            listTerminals = false
                        }
                    },
                    TransactionHandle = new TransactionHandle
                    {
                        TransactionDate = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss.ffffff")
                    }
                };

                string json = JsonConvert.SerializeObject(request);
                var content = new StringContent(json, Encoding.UTF8, "application/json");

                // Cihaz hemen yanıt vermeli, 2 sn timeout yeterli
                using (var cts = new System.Threading.CancellationTokenSource(TimeSpan.FromSeconds(2)))
                {
                    // The 2 s token cancels the request sooner than the shared client's 10 s
                    // Timeout would.
                    var response = await _httpClient.PostAsync(url, content, cts.Token);

                    if (response.IsSuccessStatusCode)
                    {
                        var responseContent = await response.Content.ReadAsStringAsync();
                        var result = JsonConvert.DeserializeObject<GetDeviceInfoResponse>(responseContent);

                        if (result != null && result.TransactionHandle != null && !string.IsNullOrEmpty(result.TransactionHandle.SerialNumber))
                        {
                            DeviceSerialNumber = result.TransactionHandle.SerialNumber;
                            DeviceFingerprint = result.TransactionHandle.Fingerprint;
                            return true;
                        }
                    }
                }
            }
            catch
            {
                // Pavo değil veya cevap vermedi
            }
            return false;
        }


        /// <summary>
        /// Runs discovery only when baseUrl is empty; a missing serial number or fingerprint alone
        /// does not trigger it here. The reply body is parsed whatever the HTTP status, and its
        /// serial number and fingerprint overwrite the cache even when they are empty. Returns null
        /// if discovery fails or any exception occurs; after an exception the connection is also
        /// cleared.
        /// </summary>
        public static async Task<GetDeviceInfoResponse> GetDeviceInfoAsync()
        {
            // Eğer URL belirlenmemişse auto-discover dene
            if (string.IsNullOrEmpty(baseUrl))
            {
                if (!await AutoDiscoverPavoDeviceAsync()) return null;
            }

            string url = baseUrl + "/GetDeviceInfo";

            var request = new GetDeviceInfoRequest
            {
                DeviceInfo = new DeviceInfo
                {
                    AdditionalInfo = new DeviceInfoAdditionalInfo
                    {
                        serialNumber = true,
                        fingerPrint = true,
                        listTerminals = false
                    }
                },
                TransactionHandle = new TransactionHandle
                {
                    TransactionDate = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss.ffffff")
                }
            };

            string json = JsonConvert.SerializeObject(request, Formatting.Indented);
            var content = new StringContent(json, Encoding.UTF8, "application/json");

            try
            {
                var response = await _httpClient.PostAsync(url, content);
                var responseContent = await response.Content.ReadAsStringAsync();

                var result = JsonConvert.DeserializeObject<GetDeviceInfoResponse>(responseContent);

                if (result != null && result.TransactionHandle != null)
                {
                    DeviceSerialNumber = result.TransactionHandle.SerialNumber;
                    DeviceFingerprint = result.TransactionHandle.Fingerprint;
                }

                return result;
            }
            catch
            {
                // After clearing, the next call scans the network again instead of retrying the
                // old URL.
                ResetConnection();
                return null;
            }
        }

        /// <summary>
        /// Reruns discovery if the URL, serial number or fingerprint is missing, then posts Pairing
        /// with the cached identity. TransactionSequence is not set in this request, so it is sent
        /// as 0. The reply's sequence plus one becomes the next Sequence.
        /// </summary>
        public static async Task<PairingResponse> PairDeviceAsync()
        {
            if (string.IsNullOrEmpty(baseUrl) || string.IsNullOrEmpty(DeviceSerialNumber) || string.IsNullOrEmpty(DeviceFingerprint))
            {
                if (!await AutoDiscoverPavoDeviceAsync()) return null;
            }

            string url = baseUrl + "/Pairing";

            var request = new PairingRequest
            {
                TransactionHandle = new TransactionHandle
                {
                    SerialNumber = DeviceSerialNumber,
                    Fingerprint = DeviceFingerprint,
                    TransactionDate = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss.ffffff")
                }
            };

            string json = JsonConvert.SerializeObject(request, Formatting.Indented);
            var content = new StringContent(json, Encoding.UTF8, "application/json");

            try
            {
                var response = await _httpClient.PostAsync(url, content);
                var body = await response.Content.ReadAsStringAsync();
                var result = JsonConvert.DeserializeObject<PairingResponse>(body);
                if (result != null && result.TransactionHandle != null)
                    Sequence = result.TransactionHandle.TransactionSequence + 1;
                return result;
            }
            catch
            {
                ResetConnection();
                return null;
            }
        }

        /// <summary>
        /// Posts PerformEOD asking for a summary receipt image with printing off, numbered with the
        /// current Sequence. Discovery, sequence update and failure handling follow the same
        /// pattern as PairDeviceAsync.
        /// </summary>
        public static async Task<PerformEODResponse> EndOfDayAsync()
        {
            // Değerler dolu değilse discovery çalıştır
            if (string.IsNullOrEmpty(baseUrl) || string.IsNullOrEmpty(DeviceSerialNumber) || string.IsNullOrEmpty(DeviceFingerprint))
            {
                if (!await AutoDiscoverPavoDeviceAsync()) return null;
            }

            string url = baseUrl + "/PerformEOD";

            var request = new PerformEODRequest
            {
                PerformEOD = new PerformEOD
                {
                    AdditionalInfo = new AdditionalInfo
                    {
                        print = false,
                        receiptImage = true,
                        useSummary = true,
                        customerReceiptImageEnabled = false,
                        merchantReceiptImageEnabled = false,
                        receiptWidth = "58mm",
                        headUnmaskLength = 4,
                        tailUnmaskLength = 4
                    }
                },
                TransactionHandle = new TransactionHandle
                {
                    SerialNumber = DeviceSerialNumber,
                    Fingerprint = DeviceFingerprint,
                    TransactionDate = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss.ffffff"),
                    TransactionSequence = Sequence,
                }
            };

            string json = JsonConvert.SerializeObject(request, Formatting.Indented);
            var content = new StringContent(json, Encoding.UTF8, "application/json");

            try
            {
                // The long client has no timeout of its own, so this 60 s token is the only limit.
                // When it fires, the exception clears the connection and null is returned.
                using (var cts = new System.Threading.CancellationTokenSource(TimeSpan.FromSeconds(60)))
                {
                    var response = await _longHttpClient.PostAsync(url, content, cts.Token);
                    var body = await response.Content.ReadAsStringAsync();
                    var result = JsonConvert.DeserializeObject<PerformEODResponse>(body);
                    // A reply without a TransactionHandle leaves Sequence unchanged, so the next
                    // request reuses the same number.
                    if (result != null && result.TransactionHandle != null)
                        Sequence = result.TransactionHandle.TransactionSequence + 1;
                    return result;
                }
            }
            catch
            {
                ResetConnection();
                return null;
            }
        }

        /// <summary>
        /// price is copied into Amount unchanged, so 150 becomes 150m. With isQR the terminal is
        /// offered only the qr slot; otherwise it gets all five slots listed. menu is added as one
        /// extra slip line labelled "Menu:". A customer receipt is printed and returned as an
        /// image; the merchant copy is off.
        /// </summary>
        public static async Task<StartPaymentResponse> StartPaymentAsync(int price, string menu , bool isQR)
        {
            if (string.IsNullOrEmpty(baseUrl) || string.IsNullOrEmpty(DeviceSerialNumber) || string.IsNullOrEmpty(DeviceFingerprint))
            {
                if (!await AutoDiscoverPavoDeviceAsync()) return null;
            }

            string url = baseUrl + "/StartPayment";

            var request = new StartPaymentRequest
            {
                TransactionHandle = new TransactionHandle
                {
                    SerialNumber = DeviceSerialNumber,
                    Fingerprint = DeviceFingerprint,
                    TransactionDate = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss.ffffff"),
                    TransactionSequence = Sequence,
                },
                Payment = new Payment
                {
                    Amount = price,
                    installmentCount = 1,
                    puan = 0,
                    CurrencyCode = "TRY",
                    SelectedSlots = isQR ? new string[] { "qr" } : new string[] { "rf", "icc", "magneticStripe" ,"qr", "manual" }, // Terminal üzerindeki okuyucu yuvaları
                    CardReadTimeout = 100,
                    AllowDismissCardRead = false,
                    AdditionalInfo = new PaymentAdditionalInfo
                    {

                        list = new List<SlipExtraInfo>{
                              new SlipExtraInfo{
                                  name = "Menu:",
                                  value = menu
                              }              
                        },
                        print = true,
                        isResponseBeforePrintEnabled = false,
                        receiptImage = true,
                        isCustomerReceiptPrintEnabled = true,
                        isMerchantReceiptPrintEnabled = false,
                        customerReceiptImageEnabled = true,
                        merchantReceiptImageEnabled = false,
                        receiptWidth = "58mm",
                        headUnmaskLength = 4,
                        tailUnmaskLength = 4,
                        header = "Pelmelix",
                        footer = "Bizi tercih ettiğiniz için teşekkür ederiz.",
                    }
                }
            };

            string json = JsonConvert.SerializeObject(request, Formatting.Indented);
            var content = new StringContent(json, Encoding.UTF8, "application/json");

            try
            {
                // Bounds the whole payment exchange at 120 s on the client that has no timeout. If
                // the limit passes, the call throws, the connection is cleared and null is
                // returned.
                using (var cts = new System.Threading.CancellationTokenSource(TimeSpan.FromSeconds(120)))
                {
                    var response = await _longHttpClient.PostAsync(url, content, cts.Token);
                    var body = await response.Content.ReadAsStringAsync();
                    var result = JsonConvert.DeserializeObject<StartPaymentResponse>(body);
                    if (result != null && result.TransactionHandle != null)
                        Sequence = result.TransactionHandle.TransactionSequence + 1;
                    return result;
                }
            }
            catch
            {
                ResetConnection();
                return null;
            }
        }

        /// <summary>
        /// Unlike payment and end of day, this uses the 10 s client, so an unanswered abort fails
        /// within that time. Discovery, Sequence handling and clearing on failure otherwise match
        /// StartPaymentAsync.
        /// </summary>
        public static async Task<AbortCurrentPaymentResponse> CancelPaymentAsync()
        {
            if (string.IsNullOrEmpty(baseUrl) || string.IsNullOrEmpty(DeviceSerialNumber) || string.IsNullOrEmpty(DeviceFingerprint))
            {
                if (!await AutoDiscoverPavoDeviceAsync()) return null;
            }

            string url = baseUrl + "/AbortCurrentPayment";

            var request = new AbortCurrentPaymentRequest
            {
                TransactionHandle = new TransactionHandle
                {
                    SerialNumber = DeviceSerialNumber,
                    Fingerprint = DeviceFingerprint, 
                    TransactionDate = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss.ffffff"),
                    TransactionSequence = Sequence,
                }
            };

            string json = JsonConvert.SerializeObject(request, Formatting.Indented);
            var content = new StringContent(json, Encoding.UTF8, "application/json");

            try
            {
                var response = await _httpClient.PostAsync(url, content);
                var body = await response.Content.ReadAsStringAsync();
                var result = JsonConvert.DeserializeObject<AbortCurrentPaymentResponse>(body);
                if (result != null && result.TransactionHandle != null)
                    Sequence = result.TransactionHandle.TransactionSequence + 1;
                return result;
            }
            catch
            {
                ResetConnection();
                return null;
            }
        }
    }
}
