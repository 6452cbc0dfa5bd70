using System;
using System.IO.Ports;
using System.Threading;

namespace PRIROLOR.BasicEnv.Application.MessageSystem
{
    /// <summary>
    /// Text commands (AT commands) to the modem on the serial port that the model lends for
    /// text messages.
    /// </summary>
    internal class SMSModem : IDisposable
    {
        private const int BaudRate = 115200;
        private const int AnswerTimeout = 10000;

        private readonly Model model;
        private readonly SerialPort port;

        /// <summary>
        /// Opens the modem port; null when the model has no port to lend.
        /// </summary>
        internal static SMSModem Open(Model model)
        {
            string portName = model.ReserveComportForSMS();
            if (string.IsNullOrEmpty(portName))
                return null;
            try
            {
                return new SMSModem(model, portName);
            }
            catch
            {
                model.ReleaseComport();
                throw;
            }
        }

        private SMSModem(Model model, string portName)
        {
            this.model = model;
            port = new SerialPort(portName.TrimEnd(':'), BaudRate);
            port.NewLine = "\r";
            port.ReadTimeout = AnswerTimeout;
            port.Open();
            Command("AT+CMGF=1\r");
        }

        /// <summary>
        /// Sends a command and returns the modem's answer up to its final OK; an ERROR answer
        /// throws.
        /// </summary>
        internal string Command(string command)
        {
            port.DiscardInBuffer();
            port.Write(command);
            string answer = "";
            DateTime end = DateTime.Now.AddMilliseconds(AnswerTimeout);
            while (DateTime.Now < end)
            {
                answer += port.ReadExisting();
                if (answer.EndsWith("OK\r\n") || answer.Contains("\r\nOK\r\n"))
                    return answer;
                if (answer.Contains("ERROR"))
                    throw new InvalidOperationException("Modem answered: " + answer.Trim());
                if (answer.EndsWith("> "))
                    return answer;
                Thread.Sleep(50);
            }
            throw new TimeoutException("No answer from the modem to " + command.Trim());
        }

        public void Dispose()
        {
            try
            {
                port.Close();
            }
            finally
            {
                model.ReleaseComport();
            }
        }
    }
}
