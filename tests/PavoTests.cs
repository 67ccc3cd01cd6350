using Pavo;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace Manager.Tests
{
    using PavoHandler = Manager.PavoHandlers.PavoHandlers;

    public class PavoTests : IDisposable
    {
        private readonly PavoTerminal _terminal = new PavoTerminal("PAV123456", "FP-9F3A");

        public PavoTests()
        {
            // The loopback prefix lets discovery reach the terminal at 127.0.0.1. ResetConnection
            // drops any device cached by an earlier test, since the handler's state is static.
            PavoHandler.SubnetPrefix = "127.0.0.";
            PavoHandler.ResetConnection();
        }

        public void Dispose()
        {
            // Each test gets its own terminal; closing it frees the port for the next one.
            _terminal.Dispose();
        }

        [Fact]
        public async Task DiscoveryFindsTheTerminalOnLoopbackAndCachesIt()
        {
            // Before Start nothing listens, so discovery fails and returns null without caching a
            // serial number.
            Assert.Null(await PavoHandler.GetDeviceInfoAsync());
            Assert.Null(PavoHandler.DeviceSerialNumber);

            _terminal.Start();
            var info = await PavoHandler.GetDeviceInfoAsync();
            Assert.Equal("PAV123456", info.TransactionHandle.SerialNumber);
            Assert.Equal("PAV123456", PavoHandler.DeviceSerialNumber);
        }

        [Fact]
        public async Task PairingThenEachResponseSequencePlusOneIsTheNextRequests()
        {
            _terminal.Start();
            // Pairing succeeds only if the handler sent the terminal's own serial number and
            // fingerprint.
            var pairing = await PavoHandler.PairDeviceAsync();
            Assert.False(pairing.HasError);

            var abort = await PavoHandler.CancelPaymentAsync();
            Assert.Equal("İşlem iptal edildi", abort.Message);
            // The terminal echoes the request's sequence, so when each answer's sequence plus one
            // equals the next answer's sequence, the handler is counting on from the last
            // response.
            Assert.Equal(pairing.TransactionHandle.TransactionSequence + 1, abort.TransactionHandle.TransactionSequence);
            var eod = await PavoHandler.EndOfDayAsync();
            Assert.Equal(abort.TransactionHandle.TransactionSequence + 1, eod.TransactionHandle.TransactionSequence);
        }

        [Fact]
        public async Task PaymentIsSentWithItsSlotsAndIsUnpaidUnlessApprovedAfterASlowCardThenEndOfDayCountsIt()
        {
            _terminal.Start();
            // The third argument true limits SelectedSlots to "qr", and false sends all five
            // slots. An unapproved payment comes back with HasError set and isSuccessful false.
            var unpaid = await PavoHandler.StartPaymentAsync(150, "Foto Menü 2", true);
            Assert.False(unpaid.Data.isSuccessful);
            Assert.True(unpaid.HasError);
            Assert.Equal(150m, (decimal)_terminal.LastPayment["Amount"]);
            Assert.Equal("TRY", (string)_terminal.LastPayment["CurrencyCode"]);
            Assert.Equal(new[] { "qr" }, _terminal.LastPayment["SelectedSlots"].Select(s => (string)s));
            Assert.Equal("Foto Menü 2", (string)_terminal.LastPayment["AdditionalInfo"]["list"][0]["value"]);

            _terminal.ApprovePayments = true;
            // An 11-second card read delays the reply; the call must still wait for it and return
            // the approved result.
            _terminal.CardReadDelay = TimeSpan.FromSeconds(11);
            var paid = await PavoHandler.StartPaymentAsync(200, "Foto Menü 1", false);
            Assert.True(paid.Data.isSuccessful);
            Assert.False(paid.HasError);
            Assert.Equal(new[] { "rf", "icc", "magneticStripe", "qr", "manual" }, _terminal.LastPayment["SelectedSlots"].Select(s => (string)s));

            // End of day counts only the approved 200 TRY payment, not the unapproved 150.
            Assert.Equal("1 işlem, toplam 200 TRY", (await PavoHandler.EndOfDayAsync()).Data.gunSonu);
        }

        [Fact]
        public async Task TerminalGoneGivesNullAndResetsThenNextCallFindsItAgain()
        {
            _terminal.Start();
            Assert.NotNull(await PavoHandler.GetDeviceInfoAsync());
            _terminal.Dispose();

            // With the terminal closed, the payment call returns null and the cached serial number
            // is cleared.
            Assert.Null(await PavoHandler.StartPaymentAsync(100, "Menü", true));
            Assert.Null(PavoHandler.DeviceSerialNumber);

            using (var back = new PavoTerminal("PAV123456", "FP-9F3A"))
            {
                back.Start();
                // A fresh terminal on the same address is found again by the next call.
                Assert.NotNull(await PavoHandler.EndOfDayAsync());
            }
        }
    }
}
