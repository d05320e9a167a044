using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace VECTOR.Tests
{
    // Drives a form as the launcher shows it and as the user presses it: keys, soft keys, typed values, its dialogs
    static class FormDriver
    {
        /// <summary>
        /// Static is included so Get, Set and Call also reach static members.
        /// </summary>
        const BindingFlags Any = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static;
        // the device's folder: settings, presets, status files, report plot
        public static readonly string Folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "RENSARA", "PNA4500");

        // a field, or else a property, of o or of a class it derives from
        public static T Get<T>(object o, string name)
        {
            // DeclaredOnly at each level, walking up the bases, because private fields of a base
            // class are not returned from the derived type. The nearest class wins, and a field
            // wins over a property.
            for (Type t = o.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, Any | BindingFlags.DeclaredOnly);
                if (f != null) return (T)f.GetValue(o);
                PropertyInfo p = t.GetProperty(name, Any | BindingFlags.DeclaredOnly);
                if (p != null) return (T)p.GetValue(o, null);
            }
            // A renamed member fails the test here instead of reading as a default.
            throw new MissingMemberException(o.GetType().Name, name);
        }

        // the value shown of a parameter of the form (IntParameter, DoubleParameter)
        public static double Ui(object o, string name)
        {
            object p = Get<object>(o, name);
            return Convert.ToDouble(p.GetType().GetProperty("UiVal").GetValue(p, null));
        }

        public static void Set(object o, string name, object value)
        {
            // Only the runtime type is searched, so a private field of a base class is not found.
            o.GetType().GetField(name, Any).SetValue(o, value);
        }

        // the method named, taking as many arguments; what it throws comes out as it is
        public static object Call(object o, string name, params object[] args)
        {
            // It matches by name and argument count only. With overloads of equal count, the first
            // returned is taken.
            MethodInfo m = o.GetType().GetMethods(Any).First(x => x.Name == name && x.GetParameters().Length == args.Length);
            try { return m.Invoke(o, args); }
            catch (TargetInvocationException x) { ExceptionDispatchInfo.Capture(x.InnerException).Throw(); throw; }
        }

        // runs the UI for ms
        public static void Pump(int ms)
        {
            // Timers and work posted from other threads run only inside DoEvents. The time given
            // is a minimum.
            for (Stopwatch sw = Stopwatch.StartNew(); sw.ElapsedMilliseconds < ms; Thread.Sleep(10))
                Application.DoEvents();
        }

        // runs the UI until cond holds; fails after ms
        public static void Wait(Func<bool> cond, int ms = 6000, [CallerLineNumber] int line = 0)
        {
            // The condition is checked before the deadline, so one that holds at the last moment
            // passes.
            for (Stopwatch sw = Stopwatch.StartNew(); !cond(); Thread.Sleep(10))
            {
                Assert.True(sw.ElapsedMilliseconds < ms, "timed out at line " + line);
                Application.DoEvents();
            }
        }

        // The form of the mode as the launcher creates and shows it (modally), from the default settings unless kept;
        // act runs once it is up, a form it leaves open is closed, a failure is rethrown
        public static T Run<T>(int mode, Action<T> act, bool keepSettings = false) where T : Form
        {
            Directory.CreateDirectory(Folder);
            // Each test starts from default settings unless keepSettings is set. Kn00 is rewritten
            // every time to turn the knob on.
            if (!keepSettings) File.Delete(Path.Combine(Folder, "Settings.xml"));
            File.WriteAllText(Path.Combine(Folder, "Kn00.xml"), "<xml_config><USEKNOB value=\"1\" /></xml_config>");
            // CreateForm is called through reflection, as the launcher creates the form.
            T f = (T)typeof(VnaForm).Assembly.GetType("VECTOR.Program").GetMethod("CreateForm", Any).Invoke(null, new object[] { mode });
            // Clears an error that a dialog answer left from the previous test.
            Exception err = dialogError = null;
            f.Shown += delegate {
                // act runs inside the modal loop, so its pumping serves the form. The 300 ms first
                // lets the form start up.
                try { Pump(300); act(f); } catch (Exception x) { err = x; }
                // A form whose act set a DialogResult is already closing.
                if (f.Visible && f.DialogResult == DialogResult.None) f.Close();
            };
            f.ShowDialog();
            f.Dispose();
            // act's own failure is reported ahead of a dialog's.
            err = err ?? dialogError;
            if (err != null) ExceptionDispatchInfo.Capture(err).Throw();
            // The form returned is disposed; only its fields and DialogResult are still read.
            return f;
        }

        // presses keys (Keys: a shortcut, or else the form's key handler) and soft keys (1..6) in turn
        public static void Key(Form f, params object[] keys)
        {
            foreach (object k in keys)
            {
                if (k is int) Call(f, "btn" + k + "_Click", f, EventArgs.Empty);
                else if (!(bool)Call(f, "ManageKeyShortcut", k)) Call(f, "Form1_KeyDown", f, new KeyEventArgs((Keys)k));
                Pump(50);
            }
        }

        // types a value into the parameter box and ends it with Enter or a unit key
        public static void Enter(Form f, string text, Keys key = Keys.Return)
        {
            // The text is set directly, so no typing events fire.
            Get<TextBox>(f, "txtParamEdit").Text = text;
            Call(f, "Form1_KeyDown", f, new KeyEventArgs(key));
            Pump(50);
        }

        static Exception dialogError;   // what an answer to a dialog threw, rethrown by Run

        // The next dialog the form opens (of the type named, or any but a loading splash) gets act, then closes with
        // result unless act closed it or result is None; a failure in act cancels the dialog and fails the test.
        // Disposing the timer returned withdraws an answer no dialog took
        public static System.Windows.Forms.Timer Answer(string typeName, Action<Form> act, DialogResult result = DialogResult.OK)
        {
            // Forms visible now are excluded, so an earlier dialog is not taken as the next one.
            Form[] open = Application.OpenForms.Cast<Form>().Where(x => x.Visible).ToArray();   // the form, not a dialog made earlier
            // A WinForms timer ticks on the UI thread, so it fires while a handler waits in
            // ShowDialog.
            System.Windows.Forms.Timer t = new System.Windows.Forms.Timer { Interval = 100 };
            t.Tick += delegate {
                Form d = Application.OpenForms.Cast<Form>().LastOrDefault(x => x.Visible && !open.Contains(x) && !(x is LoadingForm)
                                                                             && (typeName == null || x.GetType().Name == typeName));
                if (d == null) return;
                // The timer is stopped before act so it answers one dialog only. act may pump,
                // which would let the timer tick again inside it.
                t.Stop();
                try { act?.Invoke(d); }
                catch (Exception x) { dialogError = x; result = DialogResult.Cancel; }
                // Setting DialogResult closes a modal dialog. None leaves the closing to act's
                // button.
                if (result != DialogResult.None && d.Visible && d.DialogResult == DialogResult.None) d.DialogResult = result;
            };
            t.Start();
            return t;
        }
        public static void Answer<D>(Action<D> act) where D : Form { Answer(typeof(D).Name, d => act((D)d)); }

        // Mono's file dialog: the path typed into its name box, then its Save/Open key (once it has drawn the folder's
        // thumbnails: closing it while it does hangs Mono)
        public static void FileDialog(string path)
        {
            Answer(null, d => {
                Pump(500);
                // The name box is the combo whose text is not a filter pattern.
                d.Controls.OfType<ComboBox>().First(c => !c.Text.Contains("(*.")).Text = path;
                d.Controls.OfType<Button>().First(b => b.Text == "Save" || b.Text == "Open").PerformClick();
            }, DialogResult.None);
        }
    }
}
