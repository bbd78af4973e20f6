using Cirrious.CrossCore;
using Cirrious.CrossCore.Plugins;
using System.Collections.Generic;

namespace Ixnovik.Core.Background
{
    /// <summary>
    /// Contract of the background messaging service that syncs data with the broker.
    /// </summary>
    public interface IMqttService
    {
        /// <summary>
        /// O serviço está em execução?
        /// </summary>
        bool IsRunning { get; }

        /// <summary>
        /// O serviço está conectado ao broker?
        /// </summary>
        bool IsConnected { get; }

        /// <summary>
        /// Iniciar o serviço.
        /// </summary>
        void Run();

        /// <summary>
        /// Encerrar a thread, mas não desconectar do broker imediatamente (para garantir o último envio de mensagens).
        /// </summary>
        void SoftStop();

        /// <summary>
        /// Colocar a publicação pendente na fila do Mqtt e dar reset no timer de sincronia.
        /// </summary>
        void PublishNow();

        /// <summary>
        /// Forçar desconexão e reconexão do broker.
        /// </summary>
        void ReconnectNow();

        /// <summary>
        /// Encerrar o serviço.
        /// </summary>
        void Stop();

        /// <summary>
        /// Obter logs do terminal.
        /// </summary>
        IEnumerable<string> GetCurrentThreadLog();
    }

    /// <summary>
    /// Connection states of the messaging client.
    /// </summary>
    public enum MqttConnectionStatus
    {
        Disconnected,
        Connecting,
        Connected,
        /// <summary>
        /// Waiting for the broker session to be cleared before connecting again.
        /// </summary>
        WaitingSessionCleanup
    }

}
