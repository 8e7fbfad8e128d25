/*
 * Builds every runnable game variant from bot parameters, and turns variants into short text keys
 * and back again. Napravi walks the cross product of seven parameter lists, and MozdaNapravi fills
 * one Varijanta per combination. Provjeri rejects impossible combinations before a key and a
 * description are attached. IzKljuca reads a key back and recomputes the column-derived fields.
 * Column counts, the premium check and the Dirigovana check all look up the shared
 * KombinacijeKolona.MVVMKombinacije table by number, with 0 treated as free choice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Common.Bot
{
	//Skener varijanti za izvodiv, uniforman i ponovljiv test.
	public static class Varijante
	{
		//Pravi sve izvodive varijante iz parametara i preskače nemoguće kombinacije.
		public static List<Varijanta> Napravi(BotParametri p)
		{
			var izlaz = new List<Varijanta>();
			if (p == null)
				return izlaz;

			// A null or empty list in any dimension yields no variants at all. Player counts
			// always get 1 added, and Distinct removes repeats: {2, 4} becomes {2, 4, 1}, {2, 2}
			// becomes {2, 1}, and an empty list becomes {1}, leaving only solo variants. The other
			// lists are not deduplicated, so a repeated value gives variants with the same key.
			foreach (var tip in Bezbjedno(p.Tipovi))
				foreach (var igraca in Bezbjedno(p.BrojeviIgraca).Concat(new[] { 1 }).Distinct())
					foreach (var kombinacija in Bezbjedno(p.Kombinacije))
						foreach (var rangiranost in Bezbjedno(p.Rangiranosti))
							foreach (var vrijeme in Bezbjedno(p.VremenaPoPotezu))
								foreach (var kockica in Bezbjedno(p.BrojeviKockica))
									foreach (var prekid in Bezbjedno(p.Prekidi))
									{
										var v = MozdaNapravi(tip, igraca, kombinacija, rangiranost,
															vrijeme, kockica, prekid, p);
										if (v != null)
											izlaz.Add(v);
									}
			return izlaz;
		}


		static List<int> Bezbjedno(List<int> lista)
		{
			// When the list has items it is returned itself, not a copy.
			return lista == null || lista.Count == 0 ? new List<int>() : lista;
		}


		static Varijanta MozdaNapravi(int tip, int igraca, int kombinacija, int rangiranost,
									 int vrijeme, int kockica, int prekid, BotParametri p)
		{
			// Rok is filled only for the correspondence type and is 0 for every other tip.
			bool tipRok = (GameTypes)tip == GameTypes.URazlicitimVremenima;
			var v = new Varijanta
			{
				Tip = tip, BrojIgraca = igraca, Kombinacija = kombinacija, Rangiranost = rangiranost,
				VrijemePoPotezu = vrijeme, BrojKockica = kockica, Prekid = prekid,
				BrojKolona = BrojKolona(kombinacija),
				Rok = tipRok && p != null ? p.RokVrijednost : 0,
				TraziPremium = TraziPremium(kombinacija)
			};
			// BrojKolona is set before this check, so a combination missing from the table has 0
			// columns and is rejected. Key and description are built only for variants that pass.
			if (Provjeri(v) != null)
				return null;
			v.Kljuc = Kljuc(v);
			v.Opis = Opis(v);
			return v;
		}


		//Faktor trajanja: u parovima 2, inače 1.
		public static double FaktorTrajanja(Varijanta v)
		{
			return v != null && PravilaPartije.JeParovi((VrstaRangiranosti)v.Rangiranost) ? 2 : 1;
		}


		//Vraća razlog zašto varijanta nije izvodiva, ili null ako jeste.
		public static string Provjeri(Varijanta v)
		{
			if (v == null)
				return "varijanta je prazna";

			var tip = (GameTypes)v.Tip;
			var rang = (VrstaRangiranosti)v.Rangiranost;
			var prekid = (Prekid)v.Prekid;
			bool parovi = PravilaPartije.JeParovi(rang);
			bool rangirana = rang == VrstaRangiranosti.Rangirana || rang == VrstaRangiranosti.ParoviRangirana;
			bool korespondentna = tip == GameTypes.URazlicitimVremenima;
			bool solo = tip == GameTypes.SoloIgranje;

			// The checks run in order and only the first failure's message is returned. Solo and
			// one player must go together, so 1 player with any other tip fails here, and so does
			// a solo tip with 2 players.
			if (solo != (v.BrojIgraca == 1))
				return "jedan igrač postoji samo u solo partiji";
			if (solo && rang != VrstaRangiranosti.Slobodna)
				return "solo partija je uvijek slobodna";
			if (!PravilaPartije.BrojIgracaDozvoljen(rang, v.BrojIgraca))
				return parovi ? "2v2 traži tačno 4 igrača" : ImeRangiranosti(rang) + " se igra 1vs1 (tačno 2 igrača)";
			if (!solo)
			{
				bool dirigovana = ImaDirigovanu(v.Kombinacija);
				if (!PravilaPartije.TipDozvoljen(tip, rang, dirigovana))
					return "tip '" + ImeTipa(tip) + "' nije dozvoljen uz " + ImeRangiranosti(rang) + (dirigovana ? " i dirigovanu kolonu" : "");
				if (!PravilaPartije.RangiranostDozvoljena(rang, v.Kombinacija == 0))
					return ImeRangiranosti(rang) + " ne ide uz slobodan izbor kolona";
			}
			if (korespondentna && parovi)
				return "korespondentna partija ide samo pojedinačno";
			if (korespondentna && v.VrijemePoPotezu != 0)
				return "korespondentna partija nema vrijeme po potezu";
			// A correspondence game must have time 0 by the check above, while any other ranked
			// game needs a nonzero time; for example Rangirana with StandardniPotez and time 0
			// fails here.
			if (rangirana && !korespondentna && v.VrijemePoPotezu == 0)
				return "rangirana partija traži vrijeme po potezu";
			if (rangirana && v.BrojKockica != 5)
				return "rangirana partija se igra s 5 kockica";
			// Predaja and Nestanak need at least two players, so they never combine with solo.
			if ((prekid == Prekid.Predaja || prekid == Prekid.Nestanak) && v.BrojIgraca < 2)
				return "prekid traži bar dva igrača";
			if (prekid == Prekid.IstekPoteza && v.VrijemePoPotezu == 0)
				return "istek poteza traži vrijeme po potezu";
			if (prekid == Prekid.IstekPoteza && korespondentna)
				return "korespondentna partija nema istek poteza";
			if (prekid == Prekid.IstekRoka && !korespondentna)
				return "istek roka postoji samo u korespondentnoj partiji";
			if (v.BrojKolona <= 0)
				return "kombinacija kolona ne postoji";
			return null;
		}


		public static string Kljuc(Varijanta v)
		{
			// Example: Tip 1, 2 players, combination 0, rangiranost 0, 30 s, 5 dice and prekid 0
			// give "t1-i2-k0-r0-v30-b5-p0". Rok, BrojKolona and TraziPremium are not part of the
			// key.
			return $"t{v.Tip}-i{v.BrojIgraca}-k{v.Kombinacija}-r{v.Rangiranost}-v{v.VrijemePoPotezu}-b{v.BrojKockica}-p{v.Prekid}";
		}


		//Vraća varijantu iz ključa, ili null ako ključ nije ispravan.
		public static Varijanta IzKljuca(string kljuc)
		{
			if (string.IsNullOrWhiteSpace(kljuc))
				return null;

			var v = new Varijanta { Kljuc = kljuc };
			foreach (var dio in kljuc.Split('-'))
			{
				// Parts shorter than two characters are skipped, and a part with an unknown first
				// letter is ignored. A part whose remainder is not an int invalidates the whole
				// key. For example "t4-iab" returns null, while "t4-x-z9" gives Tip 4 with every
				// other field 0.
				if (dio.Length < 2)
					continue;
				int broj;
				if (!int.TryParse(dio.Substring(1), out broj))
					return null;
				switch (dio[0])
				{
					case 't': v.Tip = broj; break;
					case 'i': v.BrojIgraca = broj; break;
					case 'k': v.Kombinacija = broj; break;
					case 'r': v.Rangiranost = broj; break;
					case 'v': v.VrijemePoPotezu = broj; break;
					case 'b': v.BrojKockica = broj; break;
					case 'p': v.Prekid = broj; break;
				}
			}
			// Rok is not in the key, so it stays 0 here even for the correspondence type.
			v.BrojKolona = BrojKolona(v.Kombinacija);
			v.TraziPremium = TraziPremium(v.Kombinacija);
			// The result is not checked with Provjeri, so a parsed key may describe a variant that
			// Napravi would never produce.
			v.Opis = Opis(v);
			return v;
		}


		public static string Opis(Varijanta v)
		{
			var sb = new StringBuilder();
			sb.Append(ImeTipa((GameTypes)v.Tip));
			// "1 igrač" is used only for exactly 1 player. A solo variant with combination 0,
			// Slobodna, 5 dice, no time and Prekid.Nema reads "solo, 1 igrač, 9 kolona, slobodna,
			// 5 kockica, bez ograničenja".
			sb.Append(", ").Append(v.BrojIgraca).Append(v.BrojIgraca == 1 ? " igrač" : " igrača");
			sb.Append(", ").Append(v.BrojKolona).Append(" kolona");
			sb.Append(", ").Append(ImeRangiranosti((VrstaRangiranosti)v.Rangiranost));
			sb.Append(", ").Append(v.BrojKockica).Append(" kockica");
			sb.Append(v.VrijemePoPotezu > 0 ? $", {v.VrijemePoPotezu}s po potezu" : ", bez ograničenja");
			// Prekid.Nema is left out of the text.
			if ((Prekid)v.Prekid != Prekid.Nema)
				sb.Append(", ").Append(ImePrekida((Prekid)v.Prekid));
			return sb.ToString();
		}


		public static string ImeTipa(GameTypes tip)
		{
			switch (tip)
			{
				case GameTypes.SvakoZaSebe: return "svako za sebe";
				case GameTypes.IstovremenoPotez: return "istovremeno";
				case GameTypes.URazlicitimVremenima: return "korespondentna";
				case GameTypes.StandardniPotez: return "standardni potez";
				case GameTypes.SoloIgranje: return "solo";
				// Unlisted values fall back to the enum's ToString, which prints the bare number
				// for a value outside the enum; the two name methods below do the same.
				default: return tip.ToString();
			}
		}


		public static string ImeRangiranosti(VrstaRangiranosti rang)
		{
			switch (rang)
			{
				case VrstaRangiranosti.Rangirana: return "rangirana";
				case VrstaRangiranosti.Slobodna: return "slobodna";
				case VrstaRangiranosti.ParoviRangirana: return "parovi rangirana";
				case VrstaRangiranosti.ParoviSlobodna: return "parovi slobodna";
				default: return rang.ToString();
			}
		}


		public static string ImePrekida(Prekid prekid)
		{
			switch (prekid)
			{
				case Prekid.Nema: return "do kraja";
				case Prekid.Predaja: return "predaja";
				case Prekid.Nestanak: return "nestanak igrača";
				case Prekid.IstekPoteza: return "istek poteza";
				case Prekid.IstekRoka: return "istek roka";
				default: return prekid.ToString();
			}
		}


		//Slobodan izbor (0) se računa kao da ima dirigovanu kolonu.
		public static bool ImaDirigovanu(int kombinacija)
		{
			if (kombinacija == 0)
				return true;
			// The lookup matches each entry's Name cast to int. An unknown combination gives
			// false; a known one gives true when any of its columns is Dirigovana.
			var k = KombinacijeKolona.MVVMKombinacije.FirstOrDefault(x => (int)x.Name == kombinacija);
			return k != null && k.ListKolona.Any(c => c.columnTyps == ColumnTyps.Dirigovana);
		}


		//Slobodan izbor (0) ima 9 kolona, nepoznata kombinacija 0.
		public static int BrojKolona(int kombinacija)
		{
			if (kombinacija == 0)
				return 9;
			var k = KombinacijeKolona.MVVMKombinacije.FirstOrDefault(x => (int)x.Name == kombinacija);
			return k == null ? 0 : k.ListKolona.Count;
		}


		public static bool TraziPremium(int kombinacija)
		{
			// Free choice and unknown combinations both return true. A known combination returns
			// true with more than three columns, or else when any column type's int value is above
			// 2: three columns of types 0, 1 and 2 give false.
			if (kombinacija == 0)
				return true;
			var k = KombinacijeKolona.MVVMKombinacije.FirstOrDefault(x => (int)x.Name == kombinacija);
			if (k == null)
				return true;
			if (k.ListKolona.Count > 3)
				return true;
			return k.ListKolona.Any(c => (int)c.columnTyps > 2);
		}
	}
}
