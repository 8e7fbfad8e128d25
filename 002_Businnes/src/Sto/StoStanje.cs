/*
 * Keeps per-game table state in memory: who is on turn, a deadline for each player, and a flag
 * that limits play to choosing. One lock guards every dictionary access, and readers return copies
 * or plain values so no caller gets a live internal list. Primijeni merges a server snapshot into
 * the record, and Zaboravi or Ocisti drop records. A separate roll counter is kept with
 * Interlocked and is not touched by either.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;

namespace Businnes.Sto;

public static class StoStanje
{
    static readonly object brava = new();
    static readonly Dictionary<int, Zapis> zapisi = new();

    class Zapis
    {
        public List<int> NaPotezu = new();
        public Dictionary<int, DateTime?> Rokovi = new();
        /// <summary>
        /// Set by ZakljucajKockice and cleared whenever a snapshot brings a new turn list.
        /// </summary>
        public bool SamoIzbor;
    }

    public static void Primijeni(StanjeStola stanje)
    {
        if(stanje == null || stanje.GameId == 0)
        {
            return;
        }

        lock(brava)
        {
            if(!zapisi.TryGetValue(stanje.GameId, out var zapis))
            {
                zapis = new Zapis();
                zapisi[stanje.GameId] = zapis;
            }

            // A null list leaves the current turn unchanged, while an empty list clears it.
            // Copying keeps later changes to the snapshot from reaching the record.
            if(stanje.NaPotezu != null)
            {
                zapis.NaPotezu = new List<int>(stanje.NaPotezu);
                zapis.SamoIzbor = false;
            }

            // Deadlines are merged per player and never removed except by dropping the game. If
            // the record has player 5 and the snapshot has player 7, both are kept.
            if(stanje.Rokovi == null)
            {
                return;
            }

            foreach(var rok in stanje.Rokovi)
            {
                zapis.Rokovi[rok.PlayerId] = rok.Rok;
            }
        }
    }

    public static bool JeNaPotezu(int gameId, int playerId)
    {
        lock(brava)
        {
            return zapisi.TryGetValue(gameId, out var zapis) && zapis.NaPotezu.Contains(playerId);
        }
    }

    public static int PrviNaPotezu(int gameId)
    {
        lock(brava)
        {
            // 0 means both no record and an empty turn list.
            return zapisi.TryGetValue(gameId, out var zapis) && zapis.NaPotezu.Count > 0 ? zapis.NaPotezu[0] : 0;
        }
    }

    public static List<int> NaPotezu(int gameId)
    {
        lock(brava)
        {
            return zapisi.TryGetValue(gameId, out var zapis) ? new List<int>(zapis.NaPotezu) : new List<int>();
        }
    }

    public static DateTime? Rok(int gameId, int playerId)
    {
        lock(brava)
        {
            // null covers a missing game, a missing player and a stored null deadline alike.
            return zapisi.TryGetValue(gameId, out var zapis) && zapis.Rokovi.TryGetValue(playerId, out var rok) ? rok : null;
        }
    }

    public static void ZakljucajKockice(int gameId)
    {
        lock(brava)
        {
            if(!zapisi.TryGetValue(gameId, out var zapis))
            {
                zapis = new Zapis();
                zapisi[gameId] = zapis;
            }

            zapis.SamoIzbor = true;
        }
    }

    public static bool JeSamoIzbor(int gameId)
    {
        lock(brava)
        {
            return zapisi.TryGetValue(gameId, out var zapis) && zapis.SamoIzbor;
        }
    }


    /// <summary>
    /// Shared across all games and never reset here.
    /// </summary>
    static int mojaBacanja;

    public static int BrojacMojihBacanja => System.Threading.Volatile.Read(ref mojaBacanja);

    public static void ZabiljeziMojeBacanje() => System.Threading.Interlocked.Increment(ref mojaBacanja);

    public static void Zaboravi(int gameId)
    {
        lock(brava)
        {
            zapisi.Remove(gameId);
        }
    }

    public static void Ocisti()
    {
        lock(brava)
        {
            zapisi.Clear();
        }
    }
}
