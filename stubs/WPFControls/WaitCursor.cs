// Stand-in for the outside WPFControls library (not in the repo, not served by a registry):
// only the members the Yamb desktop client calls.
using System;
using System.Windows.Input;

namespace WPFControls
{
    /// <summary>Shows the wait cursor until disposed: <c>using (new WaitCursor()) { ... }</c>.</summary>
    public sealed class WaitCursor : IDisposable
    {
        private readonly Cursor prethodni;

        public WaitCursor()
        {
            this.prethodni = Mouse.OverrideCursor;
            Mouse.OverrideCursor = Cursors.Wait;
        }

        public void Dispose()
        {
            Mouse.OverrideCursor = this.prethodni;
        }
    }
}
