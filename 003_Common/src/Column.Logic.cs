/*
 * Holds one score column's cell values and enforces the order in which its cells may be filled.
 * Values maps each row type to a nullable int, with null meaning the cell is still empty.
 * PokusajUpisVrijednosti picks the fill rule from the column type and writes through
 * UpisiVrijednost. RefresujPodatke then raises PropertyChanged for the row's display property and
 * for each subtotal that depends on it. PokusajIzvrsitiNajavu records an announced row, which a
 * later write must match unless it is a reload, and IsEnd reports whether the column's type rule
 * leaves any cell still to fill.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.Json.Serialization;

namespace Common
{
    public partial class Column : INotifyPropertyChanged
    {
        /// <summary>
        /// Keyed by row type; a null value marks an empty cell. A missing key is also read as empty
        /// by IsEmpty and as 0 by getIntValue, and the indexer write in UpisiVrijednost adds the
        /// key. So a column built with the parameterless constructor behaves as fully empty until
        /// cells are written.
        /// </summary>
        [JsonIgnore]
        private Dictionary<RowTyps, int?> Values { get; set; } = new Dictionary<RowTyps, int?>();
        public Column()
        {
           
        }
        /// <summary>
        /// Seeds a null entry for every row type, so every cell starts empty and the dictionary
        /// holds a key for each row.
        /// </summary>
        public Column(ColumnTyps typ)
        {
            this.typ = typ;
            foreach (RowTyps e in Enum.GetValues(typeof(RowTyps)))
            {
                Values.Add(e, null);
            }
        }

        public object GetIcon()
        {
            return null;
        }

        /// <summary>
        /// Stores the value, then raises the change notifications. It checks no fill rule, so
        /// callers must check first, as PokusajUpisVrijednosti does.
        /// </summary>
        private void UpisiVrijednost(RowTyps rowTyp, int value)
        {
            Values[rowTyp] = value;
            RefresujPodatke(rowTyp);
        }
        /// <summary>
        /// Clears a cell back to empty without checking the column's fill rules, then raises the
        /// same notifications as a write.
        /// </summary>
        public void PonistiUpis(RowTyps rowTyp)
        {
            this.Values[rowTyp] = null;
            RefresujPodatke(rowTyp);
        }
        /// <summary>
        /// Maps a changed row to the property names a view binds to. kecevi also refreshes
        /// sumaMaxMin because that sum multiplies by the kecevi value. The strings must match the
        /// property names exactly, including the spelling Maksimun.
        /// </summary>
        private void RefresujPodatke(RowTyps rowTyp)
        {
            switch (rowTyp)
            {
                case RowTyps.kecevi:
                    NotifyPropertyChanged("Kecevi");
                    NotifyPropertyChanged("sumaBrojeva");
                    NotifyPropertyChanged("sumaMaxMin");
                    break;
                case RowTyps.dvojke:
                    NotifyPropertyChanged("Dvojke");
                    NotifyPropertyChanged("sumaBrojeva");
                    break;
                case RowTyps.trojke:
                    NotifyPropertyChanged("Trojke");
                    NotifyPropertyChanged("sumaBrojeva");
                    break;
                case RowTyps.cetvorke:
                    NotifyPropertyChanged("Cetvorke");
                    NotifyPropertyChanged("sumaBrojeva");
                    break;
                case RowTyps.petice:
                    NotifyPropertyChanged("Petice");
                    NotifyPropertyChanged("sumaBrojeva");
                    break;
                case RowTyps.sestice:
                    NotifyPropertyChanged("Sestice");
                    NotifyPropertyChanged("sumaBrojeva");
                    break;
                case RowTyps.maksimum:
                    NotifyPropertyChanged("Maksimun");
                    NotifyPropertyChanged("sumaMaxMin");
                    break;
                case RowTyps.minimum:
                    NotifyPropertyChanged("Minimum");
                    NotifyPropertyChanged("sumaMaxMin");
                    break;
                case RowTyps.skala:
                    NotifyPropertyChanged("Skala");
                    NotifyPropertyChanged("sumaSkalaDoJamb");
                    break;
                case RowTyps.triling:
                    NotifyPropertyChanged("Triling");
                    NotifyPropertyChanged("sumaSkalaDoJamb");
                    break;
                case RowTyps.full:
                    NotifyPropertyChanged("Full");
                    NotifyPropertyChanged("sumaSkalaDoJamb");
                    break;
                case RowTyps.poker:
                    NotifyPropertyChanged("Poker");
                    NotifyPropertyChanged("sumaSkalaDoJamb");
                    break;
                case RowTyps.jamb:
                    NotifyPropertyChanged("Jamb");
                    NotifyPropertyChanged("sumaSkalaDoJamb");
                    break;
            }
            // Raised for every row, since every subtotal feeds the overall total.
            NotifyPropertyChanged("sumaUkupno");
        }
        /// <summary>
        /// Succeeds only in a Najava column, for an empty row, while no announcement is active. It
        /// then marks the announcement active for that row. Outside a reload,
        /// PokusajUpisVrijednosti accepts no other row in this column until PodesiNajavu_Dirigovanu
        /// sets the flag back to false.
        /// </summary>
        public bool PokusajIzvrsitiNajavu(RowTyps rowTyp)
        {
            bool status = false;
            if (this.typ == ColumnTyps.Najava && IsEmpty(rowTyp) && !this.IsNajavaAktivna )
            {
                status = true;
                PodesiNajavu_Dirigovanu(true, rowTyp);                
                status = true;
            }
            return status;
        }
        /// <summary>
        /// Returns true only when a value was written. isRucnoBacanje matters only for Rucna, and
        /// isReload only for Rucna, Najava and Dirigovana. A Rucna reload still needs an empty
        /// cell, while a Najava or Dirigovana reload writes even over a filled cell. The other
        /// types ignore both flags.
        /// </summary>
        public bool PokusajUpisVrijednosti(RowTyps rowTyp, int value, bool isRucnoBacanje,bool isReload)
        {
            bool status = false;
            switch (Typ)
            {
                
                case ColumnTyps.OdozgoNaDole:
                    if (IsEmpty(rowTyp))
                    {
                        // Top-down: kecevi is always open, and any other row needs the enum value
                        // one lower to be filled. So the code treats the enum order as the table
                        // order; for example, trojke is accepted only after dvojke holds a value.
                        if (rowTyp == RowTyps.kecevi || !IsEmpty(rowTyp - 1))
                        {
                            UpisiVrijednost(rowTyp, value);
                            status = true;
                        }
                    }
                    break;
                case ColumnTyps.Slobodna:
                    if (IsEmpty(rowTyp))
                    {
                        UpisiVrijednost(rowTyp, value);
                        status = true;
                    }
                    break;
                case ColumnTyps.OdozdoNaGore:
                    // The highest row enum value is the only row open at the start. Each other row
                    // needs the value one higher to be filled, so the column fills upward.
                    int max = (int)Enum.GetValues(typeof(RowTyps)).Cast<RowTyps>().Max();
                    if (IsEmpty(rowTyp))
                    {
                        if ((int)rowTyp == max || !IsEmpty(rowTyp + 1))
                        {
                            UpisiVrijednost(rowTyp, value);
                            status = true;
                        }
                    }
                    break;
                case ColumnTyps.OdozgoIodozdo:
                    // Upper block, rows up to minimum, fills downward from kecevi. A successful
                    // write returns at once, so the lower block check is not reached.
                    if (IsEmpty(rowTyp) && (int)rowTyp <= (int)RowTyps.minimum)
                    {
                        if (rowTyp == RowTyps.kecevi || !IsEmpty(rowTyp - 1))
                        {
                            UpisiVrijednost(rowTyp, value);
                            return true;
                        }
                    }
                    max = (int)Enum.GetValues(typeof(RowTyps)).Cast<RowTyps>().Max();
                    // Lower block, rows from skala on, fills upward from the highest row enum
                    // value, which is open from the start.
                    if (IsEmpty(rowTyp) && (int)rowTyp >= (int)RowTyps.skala)
                    {
                        if ((int)rowTyp == max || !IsEmpty(rowTyp + 1))
                        {
                            UpisiVrijednost(rowTyp, value);
                            status = true;
                        }
                    }
                    break;
                case ColumnTyps.IzSredine:
                    if (IsEmpty(rowTyp))
                    {
                        // maksimum is open from the start. Rows numbered below minimum need the
                        // next higher row filled, so the upper part grows upward from maksimum.
                        // For example, if maksimum directly follows sestice in the enum, sestice
                        // opens once maksimum is filled.
                        if (rowTyp == RowTyps.maksimum || ((int)rowTyp < (int)RowTyps.minimum && !IsEmpty(rowTyp + 1)))
                        {
                            UpisiVrijednost(rowTyp, value);
                            return true;
                        }
                    }
                    if (IsEmpty(rowTyp))
                    {
                        // minimum is open from the start. Rows numbered above it need the row one
                        // lower filled, so the lower part grows downward from minimum. Rows below
                        // minimum that failed the first check also reach here, but for them this
                        // check can only fail.
                        if (rowTyp == RowTyps.minimum || ((int)rowTyp > (int)RowTyps.minimum && !IsEmpty(rowTyp - 1)))
                        {
                            UpisiVrijednost(rowTyp, value);
                            status = true;
                        }
                    }
                    break;
                case ColumnTyps.Rucna:
                    // Any empty row is allowed, but only on a hand-throw call or during a reload.
                    if (IsEmpty(rowTyp) && (isRucnoBacanje||isReload))
                    {
                        UpisiVrijednost(rowTyp, value);
                        status = true;
                    }
                    break;
                case ColumnTyps.Najava:
                    // Outside a reload, the value must go to the announced row and that row must be
                    // empty.
                    if (isReload || (isNajavaAktivna && rowTyp == this.RowNajava && IsEmpty(rowTyp)))
                    {
                        UpisiVrijednost(rowTyp, value);
                        status = true;
                    }
                    break;
                // Same rule as Najava but gated by isDirigovanaAktivna. RowNajava holds the target
                // row for both types.
                case ColumnTyps.Dirigovana:
                    if (isReload || (this.isDirigovanaAktivna && rowTyp == this.RowNajava && IsEmpty(rowTyp)))
                    {
                        
                        UpisiVrijednost(rowTyp, value);
                        status = true;
                    }                    
                    break;
                case ColumnTyps.Maksimumi:
                    {
                        if (IsEmpty(rowTyp))
                        {
                            // Any empty row is allowed, but the stored value becomes 0 unless it
                            // equals the row's fixed maximum. The zero still fills the cell, so
                            // the row cannot be written again.
                            UpisiVrijednost(rowTyp, VrijednostZaUpis(rowTyp, value));
                            status = true;
                        }
                    }
                    break;
            }
            return status;
        }

        /// <summary>
        /// Used for a Sume column, whose sum getters return these stored values instead of adding
        /// cells. All four notifications are raised so bound views pick up the new totals.
        /// </summary>
        public void PodesiSumeZaSumCol(int sumaBrojeva, int sumaMaxMin, int sumaSkalaDoJamb, int sumaUkupno)
        {
            this.sumaBrojeva_SumCol = sumaBrojeva;
            this.sumaMaxMin_SumCol = sumaMaxMin;
            this.sumaSkalaDoJamb_SumCol = sumaSkalaDoJamb;
            this.sumaUkupno_SumCol = sumaUkupno;
            NotifyPropertyChanged("sumaBrojeva");
            NotifyPropertyChanged("sumaMaxMin");
            NotifyPropertyChanged("sumaSkalaDoJamb");
            NotifyPropertyChanged("sumaUkupno");
        }

        /// <summary>
        /// Directional types check only their final cells, since their fill order forces every
        /// earlier cell to be filled first; free-order types scan every row. A type with no case
        /// here, such as Sume, returns false.
        /// </summary>
        public bool IsEnd()
        {
            bool status = false;
            switch (this.Typ)
            {
                // Top-down ends at the highest row enum value, which can only be filled after
                // every row before it.
                case ColumnTyps.OdozgoNaDole:
                        int max = (int)Enum.GetValues(typeof(RowTyps)).Cast<RowTyps>().Max();
                        if (!IsEmpty((RowTyps)max))
                        {
                            status = true;
                        }
                    break;
                case ColumnTyps.Slobodna:
                        status = true;
                        foreach (RowTyps e in Enum.GetValues(typeof(RowTyps)))
                        {
                            if(IsEmpty(e))
                            {
                                status = false;
                                break;
                            }
                        }
                    break;
                case ColumnTyps.OdozdoNaGore:
                        if (!IsEmpty(RowTyps.kecevi))
                        {
                            status = true;
                        }
                    break;
                // The two blocks end at minimum and skala, where the downward and upward fills
                // stop.
                case ColumnTyps.OdozgoIodozdo:
                        if (!IsEmpty(RowTyps.minimum) && !IsEmpty(RowTyps.skala))
                        {
                            status = true;
                        }
                    break;
                // The outward fills from maksimum and minimum end at kecevi and jamb.
                case ColumnTyps.IzSredine:
                    if (!IsEmpty(RowTyps.kecevi) && !IsEmpty(RowTyps.jamb))
                    {
                        status = true;
                    }
                    break;
                case ColumnTyps.Rucna:
                        status = true;
                        foreach (RowTyps e in Enum.GetValues(typeof(RowTyps)))
                        {
                            if (IsEmpty(e))
                            {
                                status = false;
                                break;
                            }
                        }
                    break;
                case ColumnTyps.Najava:
                        status = true;
                        foreach (RowTyps e in Enum.GetValues(typeof(RowTyps)))
                        {
                            if (IsEmpty(e))
                            {
                                status = false;
                                break;
                            }
                        }
                    break;
                case ColumnTyps.Dirigovana:
                        status = true;
                        foreach (RowTyps e in Enum.GetValues(typeof(RowTyps)))
                        {
                            if (IsEmpty(e))
                            {
                                status = false;
                                break;
                            }
                        }

                    break;
                case ColumnTyps.Maksimumi:
                        status = true;
                        foreach (RowTyps e in Enum.GetValues(typeof(RowTyps)))
                        {
                            if (IsEmpty(e))
                            {
                                status = false;
                                break;
                            }
                        }
                    break;
            }
            return status;
        }


        /// <summary>
        /// Static, so it can be called without a Column instance; every type except Maksimumi
        /// returns value unchanged. For example, Maksimumi with dvojke keeps 10, since 2 * 5 = 10,
        /// but turns 8 into 0.
        /// </summary>
        public static int VrijednostZaUpis(ColumnTyps typ, RowTyps rowTyp,int value)
        {
            if (typ == ColumnTyps.Maksimumi)
            {
                if (GetMaxValue(rowTyp) != value)
                    value = 0;
            }
            return value;
        }
        private int VrijednostZaUpis(RowTyps rowTyp, int value)
        {
            return VrijednostZaUpis(this.typ, rowTyp, value);
        }
        /// <summary>
        /// Fixed per-row maxima that a Maksimumi cell must match exactly. The number rows are face
        /// value times five, so petice gives 25 and sestice gives 30.
        /// </summary>
        private static int GetMaxValue(RowTyps rowTyps)
        {
            int value = 0;
            switch (rowTyps)
            {
                case RowTyps.kecevi:
                    value = 5;
                    break;
                case RowTyps.dvojke:
                    value = 2 * 5;
                    break;
                case RowTyps.trojke:
                    value = 3 * 5;
                    break;
                case RowTyps.cetvorke:
                    value = 4 * 5;
                    break;
                case RowTyps.petice:
                    value = 5 * 5;
                    break;
                case RowTyps.sestice:
                    value = 6 * 5;
                    break;
                case RowTyps.maksimum:
                    value = 30;
                    break;
                case RowTyps.minimum:
                    value = 5;
                    break;
                case RowTyps.skala:
                    value = 66;
                    break;
                case RowTyps.triling:
                    value = 18 + 20;
                    break;
                case RowTyps.full:
                    value = 25 + 30 + 3;
                    break;
                case RowTyps.poker:
                    value = 20 + 40 + 4;
                    break;
                case RowTyps.jamb:
                    value = 50 + 30;
                    break;
            }
            return value;
        }       
    }
}
