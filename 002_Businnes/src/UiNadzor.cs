/*
 * Watches for a stalled UI thread. A background thread posts a timestamp update to the UI thread
 * every two seconds and compares the last recorded time with a threshold. When the gap grows past
 * the threshold it logs one message with thread-pool figures, and when the UI responds again it
 * logs the recovery.
 */
using System;
using System.Threading;

namespace Businnes
{
    public static class UiNadzor
    {
        /// <summary>
        /// A non-null thread means the watchdog is running, so Ukljuci does nothing on later calls.
        /// </summary>
        private static Thread nit;
        /// <summary>
        /// Written on the UI thread and read by the watchdog thread, so it is always accessed
        /// through Volatile.
        /// </summary>
        private static long zadnjiOdzivTiks;
        /// <summary>
        /// Makes sure each stall, and each recovery, is logged only once.
        /// </summary>
        private static bool prijavljeno;

        public static void Ukljuci(int pragSekundi = 10)
        {
            if (nit != null) return;
            // Seeded with the current time so the first check does not report a stall.
            Volatile.Write(ref zadnjiOdzivTiks, DateTime.UtcNow.Ticks);
            nit = new Thread(() => Petlja(pragSekundi)) { IsBackground = true, Name = "UiNadzor" };
            nit.Start();
        }

        private static void Petlja(int pragSekundi)
        {
            var prag = TimeSpan.FromSeconds(pragSekundi);
            while (true)
            {
                try
                {
                    // Posted without waiting. While the UI thread is blocked the update stays
                    // queued and the timestamp stops moving. Example: with a threshold of 10 s and
                    // the UI blocked for 12 s, the gap reaches about 12 s and one message is
                    // logged.
                    UiSync.Post(() => Volatile.Write(ref zadnjiOdzivTiks, DateTime.UtcNow.Ticks));
                    Thread.Sleep(2000);
                    var koliko = DateTime.UtcNow - new DateTime(Volatile.Read(ref zadnjiOdzivTiks), DateTimeKind.Utc);
                    if (koliko > prag && !prijavljeno)
                    {
                        prijavljeno = true;
                        Dnevnik.Poruka(nameof(UiNadzor),
                            $"UI nit ne odgovara {koliko.TotalSeconds:0} s. {StanjePoslova()}");
                    }
                    else if (koliko <= prag && prijavljeno)
                    {
                        prijavljeno = false;
                        Dnevnik.Poruka(nameof(UiNadzor), "UI nit se odmrznula.");
                    }
                }
                catch (Exception ex)
                {
                    Dnevnik.Greska(nameof(UiNadzor), ex);
                    Thread.Sleep(2000);
                }
            }
        }

        /// <summary>
        /// Returns the pending work items, the pool thread count and the free and maximum worker
        /// threads. If reading them throws, the error is logged and a fixed text is returned.
        /// </summary>
        private static string StanjePoslova()
        {
            try
            {
                ThreadPool.GetAvailableThreads(out int radnih, out _);
                ThreadPool.GetMaxThreads(out int maxRadnih, out _);
                return $"posla u redu: {ThreadPool.PendingWorkItemCount}; " +
                       $"niti u pool-u: {ThreadPool.ThreadCount}; " +
                       $"slobodnih radnika: {radnih}/{maxRadnih}";
            }
            catch (Exception ex)
            {
                Dnevnik.Greska(nameof(UiNadzor) + "." + nameof(StanjePoslova), ex);
                return "stanje poslova nedostupno";
            }
        }
    }
}
