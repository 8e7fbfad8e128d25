/*
 * Collects latency samples per name and summarises them as percentiles. Timings reach Zabiljezi
 * directly, through ZabiljeziOd from a UTC start, or when a Start handle is disposed. Each name
 * gets its own locked Uzorci buffer in a concurrent dictionary. Uzmi drains every buffer, sorts
 * the samples and reports nearest-rank p50, p95 and p99 plus the maximum, tagged with the current
 * Izvor. Because draining resets the buffers, each Uzmi call covers only the samples recorded
 * since the previous call.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Common
{
    /// <summary>
    /// Mali skupljač mjera latence. Po ključu čuva se do <see cref="MaxUzoraka"/> uzoraka (reservoir sampling)
    /// i računaju se p50/p95/p99/max u milisekundama.
    /// </summary>
    public static class Mjera
    {
        /// <summary>
        /// Per-name cap; past it, a new sample only replaces a stored one at random, so memory per
        /// name stays bounded.
        /// </summary>
        private const int MaxUzoraka = 4000;
        private static readonly ConcurrentDictionary<string, Uzorci> mjere = new ConcurrentDictionary<string, Uzorci>();

        /// <summary>Da li se mjeri. Zadano uključeno.</summary>
        public static bool Ukljucen { get; set; } = true;

        /// <summary>Naznaka izvora mjere ("server" ili "client").</summary>
        public static string Izvor { get; set; } = "server";

        /// <summary>Početak mjerenja bloka: using (Mjera.Start("obrada")) { ... }</summary>
        public static IDisposable Start(string naziv) => Ukljucen ? (IDisposable)new Stavka(naziv) : Prazna.Instanca;

        /// <summary>Bilježi proteklo vrijeme (u ms) u zadanu mjeru. Siguran za korištenje bez provjere Ukljuceno.</summary>
        public static void Zabiljezi(string naziv, double ms)
        {
            // A disposed Stavka also comes through here, so turning Ukljucen off in the middle of
            // a timed block drops that timing.
            if (!Ukljucen || string.IsNullOrEmpty(naziv)) return;
            mjere.GetOrAdd(naziv, _ => new Uzorci()).Dodaj(ms);
        }

        /// <summary>Bilježi proteklo vrijeme od zadanog UTC trenutka.</summary>
        public static void ZabiljeziOd(string naziv, DateTime pocetakUtc)
        {
            if (!Ukljucen) return;
            Zabiljezi(naziv, (DateTime.UtcNow - pocetakUtc).TotalMilliseconds);
        }

        /// <summary>Uzima sve akumulirane mjere, računa percentile i briše brojače. Jedna vrsta po ključu.</summary>
        public static List<MjeraRezultat> Uzmi()
        {
            var lista = new List<MjeraRezultat>();
            // Takes a snapshot of the keys, so names added during the loop wait for the next call;
            // Uzmi empties buffers but leaves their names in place.
            foreach (var naziv in mjere.Keys.ToList())
            {
                if (!mjere.TryGetValue(naziv, out var u)) continue;
                double[] uz = u.UzmiIResetuj();
                // An empty buffer returns null, so names with no new samples since the last drain
                // are left out of the result.
                if (uz == null || uz.Length == 0) continue;

                Array.Sort(uz);
                // The casts to int truncate, e.g. 12.9 ms is reported as 12.
                lista.Add(new MjeraRezultat
                {
                    Naziv = naziv,
                    Izvor = Izvor,
                    Uzoraka = uz.Length,
                    P50Ms = (int)Percentil(uz, 0.50),
                    P95Ms = (int)Percentil(uz, 0.95),
                    P99Ms = (int)Percentil(uz, 0.99),
                    MaxMs = (int)uz[uz.Length - 1]
                });
            }
            return lista;
        }

        public static void Ocisti() => mjere.Clear();

        private static double Percentil(double[] sortirano, double p)
        {
            if (sortirano.Length == 0) return 0;
            // Nearest-rank index: 20 samples with p=0.95 give ceil(19)-1 = 18, the 19th smallest;
            // a single sample gives index 0 for every p.
            int ix = (int)Math.Ceiling(p * sortirano.Length) - 1;
            if (ix < 0) ix = 0;
            if (ix >= sortirano.Length) ix = sortirano.Length - 1;
            return sortirano[ix];
        }

        private class Uzorci
        {
            private readonly object brava = new object();
            private double[] podaci = new double[64];
            private int broj;
            private long ukupnoVidjeno;
            private readonly Random rnd = new Random();

            public void Dodaj(double ms)
            {
                lock (brava)
                {
                    ukupnoVidjeno++;
                    if (broj < MaxUzoraka)
                    {
                        // Capacity doubles from 64 up to the cap: 64, 128, and so on to 2048, then
                        // 4000.
                        if (broj == podaci.Length) Array.Resize(ref podaci, Math.Min(MaxUzoraka, podaci.Length * 2));
                        podaci[broj++] = ms;
                    }
                    else
                    {
                        // reservoir sampling kad premašimo cap
                        long j = (long)(rnd.NextDouble() * ukupnoVidjeno);
                        // j is uniform over all samples seen so far, so the new sample replaces a
                        // stored one with probability 4000/ukupnoVidjeno.
                        if (j < MaxUzoraka) podaci[j] = ms;
                    }
                }
            }

            public double[] UzmiIResetuj()
            {
                lock (brava)
                {
                    if (broj == 0) return null;
                    var kopija = new double[broj];
                    Array.Copy(podaci, kopija, broj);
                    // Resetting the total restarts the sampling odds, while the array keeps its
                    // grown size for the next interval.
                    broj = 0;
                    ukupnoVidjeno = 0;
                    return kopija;
                }
            }
        }

        private class Stavka : IDisposable
        {
            private readonly string naziv;
            private readonly long pocetak;
            public Stavka(string naziv) { this.naziv = naziv; pocetak = Stopwatch.GetTimestamp(); }
            public void Dispose()
            {
                // Converts Stopwatch ticks to milliseconds using the timer's frequency.
                double ms = (Stopwatch.GetTimestamp() - pocetak) * 1000.0 / Stopwatch.Frequency;
                Zabiljezi(naziv, ms);
            }
        }

        private class Prazna : IDisposable
        {
            public static readonly Prazna Instanca = new Prazna();
            public void Dispose() { }
        }
    }
}
