// Stands in for the phone's devices: its microphone and speaker (IGrabadora) record and play
// silence, as long as the recording lasted; its file reader (IBytes) reads files of this machine.
using System;
using System.IO;
using System.Threading.Tasks;
using MELRAVEX.WELLEVIO.Administration.Tickets.Mobile;
using Xamarin.Forms;

namespace Phone
{
    public class Grabadora : IGrabadora
    {
        DateTime inicio;
        byte[] grabacion;
        object reproduccion;

        public void Grabar() => inicio = DateTime.UtcNow;

        /// <summary>A WAV file of silence, 8 kHz, 16-bit mono.</summary>
        public void Detener()
        {
            int datos = (int)((DateTime.UtcNow - inicio).TotalSeconds * 8000) * 2;
            grabacion = new byte[44 + datos];
            using var wav = new BinaryWriter(new MemoryStream(grabacion));
            wav.Write("RIFF"u8);
            wav.Write(36 + datos);
            wav.Write("WAVEfmt "u8);
            wav.Write(16);
            wav.Write((short)1);
            wav.Write((short)1);
            wav.Write(8000);
            wav.Write(16000);
            wav.Write((short)2);
            wav.Write((short)16);
            wav.Write("data"u8);
            wav.Write(datos);
        }

        public byte[] ReadAllBytes() => grabacion;

        /// <summary>Plays for as long as the recording; then says "Ok" on the main thread.</summary>
        public void Reproducir()
        {
            var esta = reproduccion = new object();
            Task.Delay(TimeSpan.FromSeconds((grabacion.Length - 44) / 16000.0)).ContinueWith(_ => Device.BeginInvokeOnMainThread(() =>
            {
                if (reproduccion != esta)
                    return;
                reproduccion = null;
                MessagingCenter.Send<IGrabadora>(this, "Ok");
            }));
        }

        public void DetenerReproduccion() => reproduccion = null;

        public bool IsPlaying() => reproduccion != null;
    }

    public class LectorBytes : IBytes
    {
        public byte[] ReadAllBytes(string path)
        {
            try
            {
                return File.ReadAllBytes(path);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
