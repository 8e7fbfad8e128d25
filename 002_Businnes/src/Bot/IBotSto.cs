/*
 * Table the bot plays on: dice, ticket, roll and announcement state, table actions, and running
 * work on the UI thread.
 */
using Common;
using System;
using System.Threading.Tasks;

namespace Businnes.Bot
{
    public interface IBotSto
    {
        Kockice Kockice { get; }
        Tiket Tiket();
        bool MozeBacati { get; }
        bool CekaNajavu { get; }
        void Baci();
        bool KlikNaPolje(Column kolona, RowTyps red);
        Task<T> NaUiNiti<T>(Func<T> posao);
    }
}
