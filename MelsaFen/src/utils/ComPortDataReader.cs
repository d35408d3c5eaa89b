using System;
using System.IO.Ports;

namespace MelsaFen.utils
{
    public class ComPortDataReader
    {
        private SerialPort _serialPort;

        public ComPortDataReader(string portName)
        {
            // Only the port name is set; every other setting stays at the SerialPort defaults.
            _serialPort = new SerialPort(portName);
            _serialPort.DataReceived += SerialPort_DataReceived;
        }

        public void Start()
        {
            _serialPort.Open();
        }

        public void Stop()
        {
            _serialPort.Close();
        }

        void parseFromString(string str, out string name)
        {
            // Splits on any of the four characters and joins the first four pieces. "S 12.5kg"
            // gives ["", "", "12.5", "", ""] → "12.5". Fewer than four pieces are joined as they
            // are.
            char[] chars = { 'S', ' ', 'k', 'g' };
            string[] words = str.Split(chars);
            name = string.Join("", words, 0, Math.Min(4, words.Length));
        }


        /// <summary>
        /// SerialPort raises this on a worker thread. ReadExisting returns only what is buffered
        /// right now, which may be part of a frame.
        /// </summary>
        private void SerialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            string text = "";
            string received = _serialPort.ReadExisting();
            parseFromString(received, out text);
            Console.WriteLine("Received data: " + received);
        }
    }
}
