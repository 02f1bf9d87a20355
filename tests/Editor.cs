using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace drasaTro.Tests
{
    /// <summary>
    /// The program's main window, shown under the test display, driven through its own private
    /// members the way its menus and mouse handlers call them.
    /// </summary>
    internal sealed class Editor : IDisposable
    {
        public readonly MainForm Form = new MainForm();

        public Editor()
        {
            Form.Size = new Size(1200, 900);
            Form.Show();
            Pump();
        }

        /// <summary>Opens a PDF of <paramref name="pages"/> pages the way File ▸ Open does.</summary>
        public static Editor WithPdf(int pages)
        {
            var ed = new Editor();
            ed.Call("LoadFileFromPath", TestFiles.MakePdf(pages), false);
            Pump();
            return ed;
        }

        public static void Pump()
        {
            for (int i = 0; i < 10; i++)
                Application.DoEvents();
        }

        public object Call(string name, params object[] args)
        {
            MethodInfo m = typeof(MainForm)
                .GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)
                .Single(x => x.Name == name && x.GetParameters().Length == args.Length
                    && x.GetParameters().Zip(args, (p, a) => a == null || p.ParameterType.IsInstanceOfType(a)
                        || (p.ParameterType.IsByRef && p.ParameterType.GetElementType().IsInstanceOfType(a))).All(ok => ok));
            try
            {
                return m.Invoke(m.IsStatic ? null : Form, args);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        public T Get<T>(string field) => (T)Field(field).GetValue(Form);

        public void Set(string field, object value) => Field(field).SetValue(Form, value);

        public T Control<T>(string field) where T : class => Get<T>(field);

        public string[] Pages => Get<string[]>("pageFiles");

        public int PageIndex => Get<int>("pageIndex");

        public Bitmap Page => Get<Bitmap>("originalImage");

        /// <summary>A mouse event at an image point; at 100% zoom display and image pixels coincide.</summary>
        public void Mouse(string handler, Point p, MouseButtons button = MouseButtons.Left)
        {
            Call(handler, Control<PictureBox>("pbMain"), new MouseEventArgs(button, 1, p.X, p.Y, 0));
        }

        public void Drag(Point from, Point to)
        {
            Mouse("PbMain_SelectMouseDown", from);
            Mouse("PbMain_SelectMouseMove", new Point((from.X + to.X) / 2, (from.Y + to.Y) / 2));
            Mouse("PbMain_SelectMouseMove", to);
            Mouse("PbMain_SelectMouseUp", to);
            Pump();
        }

        /// <summary>A value of one of MainForm's private nested enums.</summary>
        public static object Nested(string enumType, string value) =>
            System.Enum.Parse(typeof(MainForm).GetNestedType(enumType, BindingFlags.NonPublic), value);

        /// <summary>
        /// Answers the modal windows that open next (other than the main one), one step each in
        /// turn, from inside their modal loops, as a user would.
        /// </summary>
        public static void Answer(params Action<Form>[] steps)
        {
            int next = 0;
            Form last = null;
            var timer = new Timer { Interval = 100 };
            Answering.Add(timer);
            timer.Tick += (s, e) =>
            {
                Form dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => !(f is MainForm) && f.Visible && f != last);
                if (dialog == null)
                    return;
                last = dialog;
                if (++next == steps.Length)
                    timer.Stop();
                try
                {
                    steps[next - 1](dialog);
                }
                catch (Exception ex)
                {
                    // Reported by Dispose; the window is closed so the test goes on.
                    timer.Stop();
                    AnswerError = new InvalidOperationException("answering " + dialog.GetType().Name + " '" + dialog.Text + "'", ex);
                    dialog.Close();
                }
            };
            timer.Start();
        }

        private static readonly System.Collections.Generic.List<Timer> Answering = new System.Collections.Generic.List<Timer>();
        private static Exception AnswerError;

        public static readonly Action<Form> Dismiss = f => f.Close();

        /// <summary>Types <paramref name="path"/> in a file dialog and confirms it.</summary>
        public static Action<Form> File(string path) => dialog =>
        {
            var all = Descendants(dialog).ToList();
            all.OfType<ComboBox>().First(c => c.DropDownStyle != ComboBoxStyle.DropDownList).Text = path;
            all.OfType<Button>().First(b => b.Text.Replace("&", "") == "Open" || b.Text.Replace("&", "") == "Save").PerformClick();
        };

        private static System.Collections.Generic.IEnumerable<Control> Descendants(Control c) =>
            c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(Descendants(x)));

        private static FieldInfo Field(string name) =>
            typeof(MainForm).GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)
            ?? throw new MissingFieldException(nameof(MainForm), name);

        public void Dispose()
        {
            // Closed as the program does on shutdown, where no confirmation is asked.
            Call("MainForm_FormClosing", Form, new FormClosingEventArgs(CloseReason.ApplicationExitCall, false));
            Form.Dispose();
            Pump();
            Answering.ForEach(t => t.Dispose());
            Answering.Clear();
            Exception error = AnswerError;
            AnswerError = null;
            if (error != null)
                throw error;
        }

        /// <summary>The menu item named <paramref name="name"/>, at any depth.</summary>
        public static ToolStripItem Find(ToolStripItemCollection items, string name) =>
            items.Cast<ToolStripItem>().Select(i => i.Name == name ? i
                : i is ToolStripDropDownItem d ? Find(d.DropDownItems, name) : null).FirstOrDefault(i => i != null);
    }
}
