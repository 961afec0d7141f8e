/*
 * Runs the converter's real entry point inside the test and clicks its buttons. A WinForms timer
 * finds the main form and answers each dialog that pops up, taking the answers from a queue in
 * order. Helpers write input files into a temp folder that belongs to one test instance, read
 * private fields by reflection and collect message box text into a list that the tests compare.
 * Parallel runs are switched off because every run uses the process-wide Application.OpenForms.
 * The second class calls the angle helpers directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Converter.Tests
{
    // Each job runs through Program.Main, its buttons pressed and mono's dialogs answered from a timer.
    public class Form1Tests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test writes into its own empty
        /// folder.
        /// </summary>
        readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "converter-" + Guid.NewGuid())).FullName;
        readonly List<string> messages = new List<string>();

        static T Field<T>(object owner, string name)
        {
            // A wrong name gives a null FieldInfo, so the test fails with a
            // NullReferenceException.
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        static IEnumerable<Control> All(Control parent)
        {
            // The walk is depth-first and lists each parent before its children, so Click presses
            // the first button with matching text in that order.
            return parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));
        }

        static void Click(Form dialog, string text)
        {
            All(dialog).OfType<Button>().First(b => b.Text == text).PerformClick();
        }

        static void Press(Form1 form, string button)
        {
            Field<Button>(form, button).PerformClick();
        }

        // An Open or Save As dialog: picks the file type, types the path, presses the button.
        static Action<Form> Pick(string path, int filterIndex, string button)
        {
            return dialog =>
            {
                // Comparing the exact type leaves out ComboBox subclasses.
                var combos = All(dialog).Where(c => c.GetType() == typeof(ComboBox)).Cast<ComboBox>().ToList();
                // The file-type box is the only drop-down-list combo, and the other combo takes
                // the typed path.
                var type = combos.First(c => c.DropDownStyle == ComboBoxStyle.DropDownList);
                // The filterIndex argument counts from 1, so 2 selects the second file type.
                type.SelectedIndex = filterIndex - 1;
                combos.First(c => c != type).Text = path;
                Click(dialog, button);
            };
        }

        void Ok(Form dialog)
        {
            // The text is read from the private field of the message box form before OK closes it.
            messages.Add(Field<string>(dialog, "msgbox_text"));
            Click(dialog, "OK");
        }

        Form1 Run(Action<Form1> press, params Action<Form>[] answers)
        {
            Form1 form = null;
            var pending = new Queue<Action<Form>>(answers);
            var answered = new HashSet<Form>();
            // The timer ticks on the UI thread inside the message loop that Main starts, and it
            // keeps ticking inside each modal dialog's nested loop.
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                if (form == null)
                {
                    form = Application.OpenForms.OfType<Form1>().FirstOrDefault();
                    // BeginInvoke runs press after this tick returns, and closing the form
                    // afterwards ends Main.
                    form?.BeginInvoke((Action)(() => { press(form); form.Close(); }));
                    return;
                }
                // The answered set keeps a dialog that is still closing from being handled a
                // second time.
                var dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != form && f.Visible && !answered.Contains(f));
                if (dialog == null) return;
                answered.Add(dialog);
                // If an extra dialog appears, Dequeue throws on the empty queue. The dialog is
                // then logged and closed, which fails the test's check on messages.
                try { pending.Dequeue()(dialog); }
                catch (Exception ex) { messages.Add(dialog.GetType().Name + ": " + ex.Message); dialog.Close(); }
            };
            timer.Start();
            typeof(Form1).Assembly.EntryPoint.Invoke(null, null);
            timer.Dispose();
            // Every queued answer must have been used.
            Assert.Empty(pending);
            return form;
        }

        string Write(string name, params string[] lines)
        {
            var path = Path.Combine(dir, name);
            File.WriteAllLines(path, lines);
            return path;
        }

        // Browses to the file with the filter given, exports it and returns the CSV lines written.
        string[] Export(string source, int filterIndex)
        {
            var csv = Path.Combine(dir, "out.csv");
            // The answers go in order: the Open dialog, the Save dialog with the first file type,
            // then the success message.
            Run(f => { Press(f, "btnBrowse"); Press(f, "btnExport"); }, Pick(source, filterIndex, "Open"), Pick(csv, 1, "Save"), Ok);
            Assert.Equal(new[] { "Result(s) successfully exported at \n" + csv }, messages);
            return File.ReadAllLines(csv);
        }

        [Fact]
        public void Browse_shows_the_file_name_and_the_format_chosen()
        {
            var sdr = Write("survey.SDR", "00NMSDR33");
            var form = Run(f => Press(f, "btnBrowse"), Pick(sdr, 2, "Open"));
            Assert.Equal("survey.SDR", Field<Label>(form, "lblSource").Text);
            Assert.Equal("SDR 33 File", Field<Label>(form, "lblFormatType").Text);
        }

        [Fact]
        public void Export_of_a_Nikon_RAW_file_writes_one_line_a_target()
        {
            var raw = Write("survey.RAW",
                "CO,Nikon RAW data format V2.00",
                "ST,1,,2,,1.500,0.0000,0.0000",
                "SS,2,1.500,25.123,0.0000,90.0000,10:00:00,",               // backsight: left out
                "SS,3,1.500,30.456,45.3015,89.3000,10:01:00,1.25 BM",       // face 1 and
                "SS,3,1.500,30.458,225.3015,270.3000,10:02:00,1.25 BM",     // face 2 average into one line
                "CP,4,,1.500,40.000,90.0000,88.0000,10:03:00,PEG");
            // The value 39.976 is 40.000 times the sine of the 88 degree zenith.
            Assert.Equal(new[] { "1,2,0.0000,,3,45.3015,30.456,1.25,BM", "1,2,0.0000,,4,90.0000,39.976,,PEG" }, Export(raw, 1));
        }

        static string Sdr(string type, params string[] fields)
        {
            // Each field is right-aligned in 16 columns after the four-character record code, so
            // "1" becomes fifteen spaces and then 1.
            return type + string.Concat(fields.Select(f => f.PadLeft(16)));
        }

        [Fact]
        public void Export_of_an_SDR33_file_writes_one_line_a_target()
        {
            var sdr = Write("survey.SDR",
                "00NMSDR33 V04-04.02",
                Sdr("07TP", "1", "2", "0.0000", "10.5000"),
                Sdr("09F1", "1", "2", "25.123", "90.0000", "10.5000"),                // backsight: left out
                Sdr("09F1", "1", "3", "30.456", "89.5000", "200.0000") + "1.25 BM",
                Sdr("09F2", "1", "3", "", "270.5000", "20.0000") + "1.25 BM");       // blank distance: the previous one; turned below 0
            // The value 10.5000 from the 07TP line comes out as 10.3000, which is 10°30'00".
            Assert.Equal(new[] { "1,2,10.3000,,3,200.0000,30.455,1.25,BM" }, Export(sdr, 2));
        }

        [Fact]
        public void Export_with_no_file_asks_for_one()
        {
            // OK dismisses the missing-file message, and then the Open dialog that follows is
            // cancelled.
            Run(f => Press(f, "btnExport"), Ok, dialog => Click(dialog, "Cancel"));   // Run fails if the Open dialog never comes
            Assert.Equal(new[] { "Please select file to export" }, messages);
        }
    }

    public class AngleRules
    {
        [Fact]
        public void Nikon_face_two_is_turned_by_180_and_wraps_below_zero()
        {
            // Adding 180 to 20 gives 200.0000.
            Assert.Equal("200.0000", Form1.DDtoDMS(new Form1().Convert2DecimalAndFaceRaw("20.0000", "270.0000")));
        }

        [Fact]
        public void A_third_seconds_digit_is_rounded()
        {
            Assert.Equal("45.3016", Form1.DDtoDMS(new Form1().Convert2DecimalAndFaceRaw("45.30155", "90.0000")));
        }

        [Fact]
        public void DDtoDMS_carries_60_seconds_into_the_minutes()
        {
            // 10.99999 degrees is 10°59'59.964". The seconds round to 60 and carry over to give
            // 11°00'00".
            Assert.Equal("11.0000", Form1.DDtoDMS(10.99999));
        }
    }
}
