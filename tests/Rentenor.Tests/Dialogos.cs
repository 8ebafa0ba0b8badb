// Answers, from the test, the modal dialogs a handler opens (Mono's InputBox and MessageBox forms, ayuSuscriptores, OpenFileDialog).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace Rentenor.Tests
{
    internal static partial class Entorno
    {
        /// <summary>
        /// Runs accion while a WinForms timer (it ticks inside every modal loop on this thread) answers each
        /// modal dialog that opens: a MessageBox is recorded and closed with OK (or with the next reply when it is a
        /// DialogResult); any other dialog takes the next
        /// reply: a string is typed into its TextBox and accepted, null cancels, an Action&lt;Form&gt; does its own
        /// steps. A dialog with no reply left is cancelled and recorded as "(sin respuesta) title". Returns the
        /// texts recorded, in order; every reply must have been used.
        /// </summary>
        internal static List<string> Contestar(Action accion, params object[] respuestas)
        {
            var mensajes = new List<string>();
            var pendientes = new Queue<object>(respuestas ?? new object[] { null });
            var atendidos = new HashSet<Form>();
            using (var timer = new Timer { Interval = 50 })
            {
                timer.Tick += (s, e) =>
                {
                    Form dialogo = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible && !atendidos.Contains(f));
                    if (dialogo == null) return;
                    atendidos.Add(dialogo);
                    // Answered from the message loop, not inside Tick, so a dialog the answer opens is answered too.
                    dialogo.BeginInvoke((Action)(() =>
                    {
                        try { Atender(dialogo, pendientes, mensajes); }
                        catch (Exception ex) { mensajes.Add("(error) " + ex.Message); dialogo.DialogResult = DialogResult.Cancel; }
                    }));
                };
                timer.Start();
                accion();
            }
            if (pendientes.Count > 0) throw new InvalidOperationException(pendientes.Count + " respuestas sin usar; mostrados: " + string.Join(" | ", mensajes));
            return mensajes;
        }

        private static void Atender(Form dialogo, Queue<object> pendientes, List<string> mensajes)
        {
            FieldInfo texto = dialogo.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
            if (texto != null)
            {
                mensajes.Add((string)texto.GetValue(dialogo));
                dialogo.DialogResult = pendientes.Count > 0 && pendientes.Peek() is DialogResult ? (DialogResult)pendientes.Dequeue() : DialogResult.OK;
                return;
            }
            if (pendientes.Count == 0) mensajes.Add("(sin respuesta) " + dialogo.Text);
            object respuesta = pendientes.Count > 0 ? pendientes.Dequeue() : null;
            if (respuesta is Action<Form> pasos) { pasos(dialogo); return; }
            if (respuesta is string escrito) Controles<TextBox>(dialogo).First().Text = escrito;
            dialogo.DialogResult = respuesta == null ? DialogResult.Cancel : DialogResult.OK;
        }

        /// <summary>
        /// A reply for the file dialog: types the path into its file name box and presses its Open button.
        /// </summary>
        internal static Action<Form> ElegirArchivo(string ruta)
        {
            return dialogo =>
            {
                ComboBox nombre = Controles<ComboBox>(dialogo).First(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown);
                nombre.Text = ruta;
                Controles<Button>(dialogo).First(b => b.Text.Replace("&", "") == "Open").PerformClick();
            };
        }

        internal static IEnumerable<T> Controles<T>(Control padre) where T : Control
        {
            foreach (Control c in padre.Controls)
            {
                if (c is T t) yield return t;
                foreach (T hijo in Controles<T>(c)) yield return hijo;
            }
        }
    }
}
