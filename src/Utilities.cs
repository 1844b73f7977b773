namespace TorviFen
{
    using System;
    using System.Windows.Forms;

    public static class Utilities
    {
        /// <summary>
        /// Shows a failure to the user, titled with its code.
        /// </summary>
        public static void CriticalError(String code, Exception ex)
        {
            CriticalError(code, ex.ToString());
        }

        public static void CriticalError(String code, String msg)
        {
            MessageBox.Show(msg, code, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
