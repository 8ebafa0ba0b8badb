// Helpers for CicloTests and AcuseTests: async work started from the tests and waited for on this thread, and the receiver's event at the SII stand-in.
using System;
using System.Collections.Concurrent;
using System.Configuration;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using PribeVo.Configuraciones;
using SIMPLE_API.WS.Autenticacion;
using Xunit;

namespace Rentenor.Tests
{
    internal static partial class Entorno
    {
        /// <summary>
        /// Home of the continuations of what the tests start (the window's async handlers, the workers): they run on
        /// this thread while EsperarQue waits, as the window's message loop runs them. Mono's own
        /// WindowsFormsSynchronizationContext posts to the thread that first made one, and xunit may run a test on another.
        /// </summary>
        sealed class Bucle : SynchronizationContext
        {
            readonly ConcurrentQueue<Action> cola = new ConcurrentQueue<Action>();
            public override void Post(SendOrPostCallback d, object estado) => cola.Enqueue(() => d(estado));
            internal void Procesar() { while (cola.TryDequeue(out Action a)) Correr(a); }
            internal void Correr(Action a)
            {
                var previo = Current;
                SetSynchronizationContext(this);
                try { a(); } finally { SetSynchronizationContext(previo); }
            }
        }

        static readonly Bucle bucle = new Bucle();

        /// <summary>
        /// Starts async work (a button's handler, a worker's Actualizar) with its continuations kept for EsperarQue.
        /// </summary>
        internal static T Iniciar<T>(Func<T> inicio)
        {
            T r = default(T);
            bucle.Correr(() => r = inicio());
            return r;
        }

        internal static void Pulsar(Form ventana, string manejador, object emisor) => Iniciar(() => Invocar(ventana, manejador, emisor, EventArgs.Empty));

        /// <summary>
        /// Runs the pending continuations and the window's messages until the condition holds.
        /// </summary>
        internal static void EsperarQue(Func<bool> condicion, int segundos = 60)
        {
            DateTime limite = DateTime.Now.AddSeconds(segundos);
            while (!condicion())
            {
                Assert.True(DateTime.Now < limite, "Tiempo de espera agotado.");
                bucle.Procesar();
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        internal static void Esperar(Task tarea)
        {
            EsperarQue(() => tarea.IsCompleted);
            tarea.GetAwaiter().GetResult();
        }

        internal static int Veces(System.Collections.Generic.List<string> lineas, string texto)
        {
            lock (lineas) return lineas.FindAll(l => l.Contains(texto)).Count;
        }

        /// <summary>
        /// The receiver registers its event for a document at the SII stand-in (ingresarAceptacionReclamoDoc).
        /// </summary>
        internal static void RegistrarEvento(string rut, string dv, int tipo, int folio, string accion)
        {
            string sobre = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:ws=\"http://ws.registroreclamodte.diii.sdi.sii.cl\"><soapenv:Body>"
                + "<ws:ingresarAceptacionReclamoDoc><rutEmisor>" + rut + "</rutEmisor><dvEmisor>" + dv + "</dvEmisor><tipoDoc>" + tipo + "</tipoDoc><folio>" + folio
                + "</folio><accionDoc>" + accion + "</accionDoc></ws:ingresarAceptacionReclamoDoc></soapenv:Body></soapenv:Envelope>";
            using (var cliente = new WebClient { Encoding = Encoding.UTF8 })
            {
                cliente.Headers[HttpRequestHeader.ContentType] = "text/xml; charset=utf-8";
                cliente.Headers[HttpRequestHeader.Cookie] = "TOKEN=" + Token.ObtenerToken(Conf.Datos.X509.Certificado, null);
                string respuesta = cliente.UploadString(ConfigurationManager.AppSettings["UrlSII"] + "WSREGISTRORECLAMODTE/registroreclamodteservice", sobre);
                Assert.Contains("<codResp>0</codResp>", respuesta);
            }
        }
    }
}
