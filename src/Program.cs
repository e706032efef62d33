/*
 * Starts the Windows Forms message loop with drasaNiaForm as main window.
 */
using System;
using System.Windows.Forms;

namespace DrasaNia
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new drasaNiaForm());
        }
    }
}
