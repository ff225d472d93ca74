using System.Windows.Forms;

namespace PelteLin.NET
{
    public class SWUtilForm
    {
        #region Combo Box

        /// <summary>
        /// Sets a string to be shown in a combo box control
        /// </summary>
        /// <param name="cb">The combo box control in which the string should be shown</param>
        /// <param name="textToSet">The string to show in the combo box control</param>
        public static void SetTextInCombo(ComboBox cb, string textToSet)
        {
            #region parameter check
            if (cb == null) return;
            #endregion

            if (string.IsNullOrEmpty(textToSet))
            {
                // Null or empty text clears the selection instead of adding an empty entry.
                cb.SelectedIndex = -1;
            }
            else
            {
                // wenn der Werte noch nicht in der Liste ist: hinzufügen
                if (cb.FindStringExact(textToSet) < 0)
                {
                    // New values go to the top of the list. FindStringExact ignores case, so a
                    // value differing only in case is not added again.
                    cb.Items.Insert(0, textToSet);
                }
                cb.Text = textToSet;
            }
        }//SetTextInCombo
        #endregion

    }
}
