/*
 * Host that the bot writes lines to, exits through, and opens game tables from.
 */
using System.Threading.Tasks;

namespace Businnes.Bot
{
    public interface IBotOkruzenje
    {
        void Ispisi(string linija);
        void Ugasi(int kod);
        Task<IBotSto> OtvoriSto(int gameId);
    }
}
