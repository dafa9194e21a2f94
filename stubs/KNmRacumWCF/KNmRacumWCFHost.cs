// Stand-in for the Kactus application server's KNmRacumWCF service, which can't be had here
// (see ../../../shared/stand-in.md): a net.tcp listener on 127.0.0.1 that reads the library's
// messages with WCF's binary session encoder and answers them from a SQLite database.
// Start: dotnet run --project stubs/KNmRacumWCF -- PORT [DATABASE_FILE] [INACTIVITY_SECONDS]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using System.Xml;
using KNmRacumBD.ServiceReference;
using Microsoft.Data.Sqlite;

namespace KNmRacumWCF
{
    public class KNmRacumWCFHost
    {
        private const string Ns = "http://kactus";
        private readonly SqliteConnection db;
        private readonly int inactividad;
        private readonly List<TcpClient> conexiones = new List<TcpClient>();
        private readonly BufferManager buffers = BufferManager.CreateBufferManager(0, int.MaxValue);
        private TcpListener listener;

        public static void Main(string[] args)
        {
            KNmRacumWCFHost host = new KNmRacumWCFHost(args.Length > 1 ? args[1] : null, args.Length > 2 ? int.Parse(args[2]) : 600);
            Console.WriteLine("KNmRacumWCF escuchando en net.tcp://127.0.0.1:" + host.Start(int.Parse(args[0])) + "/KNmRacumWCF");
            Thread.Sleep(Timeout.Infinite);
        }

        public KNmRacumWCFHost(string baseDatos, int segundosInactividad)
        {
            db = new SqliteConnection("Data Source=" + (baseDatos ?? ":memory:"));
            db.Open();
            KNmRacumWCFService.Ejecutar(db, "create table if not exists programas(codigo, ruta); create table if not exists salidas(programa, usuario, empresa, fecha); create table if not exists rmt(usuario, empresa, datos)", null, out _);
            inactividad = segundosInactividad;
        }

        public int Start(int puerto)
        {
            listener = new TcpListener(IPAddress.Loopback, puerto);
            listener.Start();
            new Thread(Aceptar) { IsBackground = true }.Start();
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        public void Stop()
        {
            listener.Stop();
            lock (conexiones)
            {
                conexiones.ForEach(c => c.Close());
            }
        }

        private void Aceptar()
        {
            try
            {
                while (true)
                {
                    TcpClient conexion = listener.AcceptTcpClient();
                    lock (conexiones)
                    {
                        conexiones.Add(conexion);
                    }
                    new Thread(() => Atender(conexion)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException)
            {
            }
        }

        // Una sesion por conexion: el preambulo de [MC-NMF] y luego un mensaje por registro Sized Envelope.
        private void Atender(TcpClient conexion)
        {
            MessageEncoder encoder = new BinaryMessageEncodingBindingElement().CreateMessageEncoderFactory().CreateSessionEncoder();
            KNmRacumWCFService servicio = new KNmRacumWCFService(db);
            conexion.ReceiveTimeout = inactividad * 1000;
            try
            {
                Stream s = conexion.GetStream();
                for (int tipo = s.ReadByte(); tipo != -1 && tipo != 0x07; tipo = s.ReadByte())
                {
                    switch (tipo)
                    {
                        // Version, mode, via and known-encoding records are read and dropped
                        // without checking their values. A WCF net.tcp listener checks them and
                        // answers an unknown via or an unsupported version, mode or encoding with
                        // a fault record before closing.
                        case 0x00: s.ReadExactly(new byte[2]); break;
                        case 0x01:
                        case 0x03: s.ReadByte(); break;
                        case 0x02: s.ReadExactly(new byte[LeerTamano(s)]); break;
                        case 0x0C: s.WriteByte(0x0B); break;
                        case 0x06:
                            byte[] entrada = new byte[LeerTamano(s)];
                            s.ReadExactly(entrada);
                            ArraySegment<byte> salida = encoder.WriteMessage(Responder(encoder.ReadMessage(new ArraySegment<byte>(entrada), buffers), servicio), int.MaxValue, buffers);
                            s.WriteByte(0x06);
                            for (uint n = (uint)salida.Count; ; n >>= 7)
                            {
                                s.WriteByte((byte)(n < 0x80 ? n : (n & 0x7F) | 0x80));
                                if (n < 0x80) break;
                            }
                            s.Write(salida);
                            break;
                        default: return;
                    }
                }
                s.WriteByte(0x07);
            }
            catch (Exception)
            {
            }
            finally
            {
                conexion.Close();
                lock (conexiones)
                {
                    conexiones.Remove(conexion);
                }
            }
        }

        private static int LeerTamano(Stream s)
        {
            int tamano = 0;
            for (int desplazamiento = 0; ; desplazamiento += 7)
            {
                int b = s.ReadByte();
                if (b == -1) throw new EndOfStreamException();
                tamano |= (b & 0x7F) << desplazamiento;
                if (b < 0x80) return tamano;
            }
        }

        private static DataContractSerializer Serializador(Type tipo, string nombre)
        {
            return new DataContractSerializer(tipo, nombre, Ns, new[] { typeof(object[]) });
        }

        private static Message Responder(Message pedido, KNmRacumWCFService servicio)
        {
            // An action that matches no operation makes First throw outside the try, so the
            // session closes without a reply; a WCF service would answer with an
            // ActionNotSupported fault.
            MethodInfo metodo = typeof(IKNmRacumWCF).GetMethods().First(m => m.GetCustomAttribute<OperationContractAttribute>().Action == pedido.Headers.Action);
            string accion = metodo.GetCustomAttribute<OperationContractAttribute>().ReplyAction;
            ParameterInfo[] parametros = metodo.GetParameters();
            object[] valores = new object[parametros.Length];
            Message respuesta;
            try
            {
                XmlDictionaryReader lector = pedido.GetReaderAtBodyContents();
                lector.ReadStartElement(metodo.Name, Ns);
                for (int i = 0; i < parametros.Length; i++)
                {
                    if (!parametros[i].IsOut)
                        valores[i] = Serializador(Tipo(parametros[i]), parametros[i].Name).ReadObject(lector);
                }
                if (servicio.Usuario == null && metodo.Name != "ProgramLogin" && metodo.Name != "BuscarFechaServidor")
                    throw new InvalidOperationException("Sesion no iniciada");
                object resultado = metodo.Invoke(servicio, BindingFlags.DoNotWrapExceptions, null, valores, null);
                respuesta = Message.CreateMessage(pedido.Version, accion, new Cuerpo(w =>
                {
                    w.WriteStartElement(metodo.Name + "Response", Ns);
                    if (metodo.ReturnType != typeof(void))
                        Serializador(metodo.ReturnType, metodo.Name + "Result").WriteObject(w, resultado);
                    for (int i = 0; i < parametros.Length; i++)
                    {
                        if (parametros[i].ParameterType.IsByRef)
                            Serializador(Tipo(parametros[i]), parametros[i].Name).WriteObject(w, valores[i]);
                    }
                    w.WriteEndElement();
                }));
            }
            catch (Exception e)
            {
                respuesta = Message.CreateMessage(pedido.Version, new FaultCode("Receiver"), e.Message, accion);
            }
            respuesta.Headers.RelatesTo = pedido.Headers.MessageId;
            return respuesta;
        }

        private static Type Tipo(ParameterInfo parametro)
        {
            return parametro.ParameterType.IsByRef ? parametro.ParameterType.GetElementType() : parametro.ParameterType;
        }

        private class Cuerpo : BodyWriter
        {
            private readonly Action<XmlDictionaryWriter> escribir;

            public Cuerpo(Action<XmlDictionaryWriter> escribir) : base(true)
            {
                this.escribir = escribir;
            }

            protected override void OnWriteBodyContents(XmlDictionaryWriter writer)
            {
                escribir(writer);
            }
        }
    }
}
