/*
 * Keeps one player's score sheet: sorted playing columns followed by a single Sume column that
 * must stay last. Finishing a move clears any Najava or Dirigovana announcement on that column and
 * recomputes totals into the last column. It then advances the move counter, which notifies bound
 * display text.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.Json.Serialization;

namespace Common;
public class Tiket :INotifyPropertyChanged
{
    public List<Column> columns { get; set; } = new List<Column>();
    private int potezNo;
    private int poReduIgrac;

    public Tiket()
    {
       
    }
    public Tiket(Player pl,List<ColumnTyps> listaColona,int poRedu,bool isLoggedOwner)
    {
        // Sorts the caller's list in place, so the columns follow ColumnTyps order whatever the
        // input order.
        listaColona.Sort();
        Igrac = pl;
        foreach (var kolona in listaColona)
        {
            Column col = new Column(kolona);
            columns.Add(col);
        }
        // Appended after all playing columns; loops stopping at Count - 1 and calls to Last() rely
        // on this position.
        Column kolonaSuma = new Column(ColumnTyps.Sume);
        columns.Add(kolonaSuma);
       
        IsLoggedOwner = isLoggedOwner;
        PoReduIgrac = poRedu;
    }
    public Player Igrac { get; set; }

    
    public int PotezNo
    {
        get { return potezNo; }
        set { potezNo = value;NotifyPropertyChanged("DisplayBrojPoteza"); }
    }
    public int PoReduIgrac
    {
        get { return poReduIgrac; }
        set { poReduIgrac = value;NotifyPropertyChanged("PoReduIgrac");NotifyPropertyChanged("IsPoReduButtonVisible"); }
    }

    public bool IsRemoveButtonVisible { get; set; }
    public bool IsPoReduButtonVisible { get; set; }
    public bool IsLoggedOwner { get; set; }
    [JsonIgnore]
    public int MaxBrojPoteza => columns.Count(c => c.Typ != ColumnTyps.Sume) * 13;
    [JsonIgnore]
    public string DisplayBrojPoteza
    {
        get
        {
            if (PotezNo==0)
            {
                return "0/" + MaxBrojPoteza.ToString();
            }
            return PotezNo.ToString() + "/" + MaxBrojPoteza.ToString();
        }
    }
    [JsonIgnore]
    public bool IsNajavaAktivna
    {
        get
        {
            // Only the first Najava column is read; with no such column the result stays false.
            bool ret = false;
            foreach (Column col in columns)
            {
                if (col.Typ == ColumnTyps.Najava)
                {
                    ret = col.IsNajavaAktivna;
                    break;
                }
            }
            return ret;
        }
    }
    [JsonIgnore]
    public bool IsDirigovanaAktivna
    {
        get
        {
            bool ret = false;
            foreach (Column col in columns)
            {
                if (col.Typ == ColumnTyps.Dirigovana)
                {
                    ret = col.IsDirigovanaAktivna;
                    break;
                }
            }
            return ret;
        }
    }

    public event PropertyChangedEventHandler? PropertyChanged;
    private void NotifyPropertyChanged(string property)
    {
        if (PropertyChanged != null)
        {
            PropertyChanged(this, new PropertyChangedEventArgs(property));
        }
    }
    public bool IsEnd()
    {
        bool ret = true;
        // Skips the last (Sume) column, so this is true when every playing column is finished, or
        // when there are none.
        for (int i = 0; i < columns.Count - 1; i++)
        {
            if(columns[i].IsEnd() == false)
            {
                ret = false;
                break;
            }
        }
        return ret;
    }
    public void PotezZavrsen(Column col,RowTyps row)
    {
        if (col.Typ == ColumnTyps.Najava || col.Typ == ColumnTyps.Dirigovana)
            col.PodesiNajavu_Dirigovanu(false, row);
        IzracunajSume();
        PotezNo++;
    }
    public string? SavjetZaPotez(Kockice kockice)
    {
        if (kockice == null) return null;
        List<Column> kolonCheck = columns.FindAll(c =>c.Typ != ColumnTyps.Sume&& !c.IsEnd());
        if (kolonCheck.Count == 0)
        {
            return null;
        }
        // If only Najava columns remain and nothing is announced, "najavi" is returned while
        // BrojBacanja is 0 or 1, and null after that.
        if (kolonCheck.TrueForAll(c => c.Typ == ColumnTyps.Najava) && !IsNajavaAktivna)
        {
            if (kockice.BrojBacanja > 1) return null;
            return "najavi";
        }
        // If only Rucna columns remain, "baci-sve" is suggested after at least one throw unless
        // IsRucnoBacanje is set. Every other case gives null.
        if (kolonCheck.TrueForAll(c => c.Typ == ColumnTyps.Rucna) && kockice.BrojBacanja > 0&&!kockice.IsRucnoBacanje)
            return "baci-sve";
        return null;
    }
    public void IzracunajSume()
    {
        int svrijednost = 0;
        int srazlika = 0;
        int sSkalaDoJambZbir = 0;
        int sukupno = 0;
        // Adds the four per-column sums from every column except the last, then writes the totals
        // into the Sume column.
        for (int i = 0; i < columns.Count - 1; i++)
        {
            svrijednost += columns[i].sumaBrojeva;
            srazlika += columns[i].sumaMaxMin;
            sSkalaDoJambZbir += columns[i].sumaSkalaDoJamb;
            sukupno += columns[i].sumaUkupno;
        }
        columns.Last().PodesiSumeZaSumCol(svrijednost, srazlika, sSkalaDoJambZbir, sukupno);
    }
    public int KonacanRezultat()
    {
        // Reflects the most recent IzracunajSume call.
        return columns.Last().sumaUkupno_SumCol;
    }
}
