using Unity.Collections;
using Unity.Netcode;
using UnityEngine;

namespace EndlessDays
{
    // Everyone's sky comes from their own clock, so every screen gets the host's: where the
    // day starts, how many times it has turned over, and the day number on the clock.
    internal static class ClockSync
    {
        private const string ClockMessage = "EndlessDays.Clock";
        /// <summary>
        /// Holds the manager that already has the handler, so a handler is added only once per
        /// network session.
        /// </summary>
        private static CustomMessagingManager registeredOn;

        internal static void Register()
        {
            NetworkManager net = NetworkManager.Singleton;
            CustomMessagingManager manager = net != null && net.IsListening
                ? net.CustomMessagingManager : null;
            // A new manager after a reconnect is different from the stored one, so it gets the
            // handler again.
            if (manager == null || manager == registeredOn) return;
            manager.RegisterNamedMessageHandler(ClockMessage, OnClock);
            registeredOn = manager;
        }

        internal static void Send(int shiftHours, int day)
        {
            NetworkManager net = NetworkManager.Singleton;
            if (net == null || !net.IsServer || net.CustomMessagingManager == null) return;
            // Eight bytes hold two 4-byte ints. OnClock reads them in this same order: shift
            // first, then day.
            using (FastBufferWriter writer = new FastBufferWriter(8, Allocator.Temp))
            {
                writer.WriteValueSafe(shiftHours);
                writer.WriteValueSafe(day);
                // Sent to everyone, joiners included; the host repeats this often.
                net.CustomMessagingManager.SendNamedMessageToAll(
                    ClockMessage, writer, NetworkDelivery.Reliable);
            }
        }

        private static void OnClock(ulong sender, FastBufferReader reader)
        {
            NetworkManager net = NetworkManager.Singleton;
            // Only clients take the message, and only from the server. The host ignores its own
            // broadcast.
            if (net == null || net.IsServer || sender != NetworkManager.ServerClientId) return;
            reader.ReadValueSafe(out int shiftHours);
            reader.ReadValueSafe(out int day);
            DayLoop.HostClockReceived(shiftHours, day);
        }
    }
}
