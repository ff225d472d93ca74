/*
 * Drives SWUtilForm.SetTextInCombo on ComboBoxes placed on a shown Form, one with the default
 * style and one with DropDownList. A text that is not in the list is expected to be inserted at
 * index 0 and selected. A listed text is selected without being added again, an empty text clears
 * the selection, and a null combo must pass without an exception.
 */
using System.Windows.Forms;
using PelteLin.NET;
using Xunit;

namespace AS6.Tests
{
    // SWUtilForm.SetTextInCombo on a real ComboBox (needs the X display: the tests run under xvfb-run)
    public class SWUtilFormTests
    {
        [Fact]
        public void AMissingTextIsAddedToTheListAndShown()
        {
            using (Form form = new Form())
            {
                ComboBox cb = new ComboBox();
                cb.Items.AddRange(new object[] { "Standard", "Professional" });
                form.Controls.Add(cb);
                // Showing the form gives the combo its window handle before the call.
                form.Show();

                SWUtilForm.SetTextInCombo(cb, "Enterprise");

                // The new text is placed in front, and the existing items move down by one.
                Assert.Equal(new object[] { "Enterprise", "Standard", "Professional" }, new object[] { cb.Items[0], cb.Items[1], cb.Items[2] });
                Assert.Equal("Enterprise", cb.Text);
                Assert.Equal(0, cb.SelectedIndex);
            }
        }

        [Fact]
        public void AListedTextIsSelectedOnceAndAnEmptyTextClearsTheSelection()
        {
            using (Form form = new Form())
            {
                ComboBox cb = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
                cb.Items.AddRange(new object[] { "Standard", "Professional" });
                form.Controls.Add(cb);
                form.Show();

                SWUtilForm.SetTextInCombo(cb, "Professional");
                Assert.Equal(2, cb.Items.Count);
                Assert.Equal(1, cb.SelectedIndex);

                SWUtilForm.SetTextInCombo(cb, "");
                Assert.Equal(-1, cb.SelectedIndex);
                // Passes as long as a null combo raises no exception.
                SWUtilForm.SetTextInCombo(null, "Standard");
            }
        }
    }
}
