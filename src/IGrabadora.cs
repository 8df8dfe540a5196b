namespace MELRAVEX.WELLEVIO.Administration.Tickets.Mobile
{
    /// <summary>
    /// The platform's voice recorder and player; on "Ok" through MessagingCenter, playback has ended.
    /// </summary>
    public interface IGrabadora
    {
        void Grabar();
        void Detener();
        byte[] ReadAllBytes();
        void Reproducir();
        void DetenerReproduccion();
        bool IsPlaying();
    }
}
