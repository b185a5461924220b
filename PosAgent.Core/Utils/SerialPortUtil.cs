/*
 * Owns one serial connection to a printer. OpenPort opens a COM port at a baud rate chosen by
 * index and starts a thread that echoes incoming bytes to the console, WriteCommBlock sends raw
 * bytes, and ClosePort stops the thread and releases the port. The caller and the read thread
 * share the keepReading flag and the port object.
 */
using System.IO.Ports;
using System.Text;

namespace PosAgent.Core.Utils;

/// <summary>시리얼 포트로 프린터와 통신한다.</summary>
public class SerialPortUtil
{
    private SerialPort? serialPort;
    private Thread? watchThread;
    private bool keepReading;
    private string? portName;
    private int baudRate;

    /// <summary>포트가 열려 있는지 여부.</summary>
    public bool IsConnected { get; private set; } = false;

    public bool OpenPort(int portNumber, int baudRateIndex)
    {
        // Example: index 2 selects 9600 baud; indices outside 0–7 fail before any port is touched.
        var baudRates = new[] { 2400, 4800, 9600, 14400, 19200, 38400, 57600, 115200 };

        if (baudRateIndex < 0 || baudRateIndex >= baudRates.Length)
            return false;

        baudRate = baudRates[baudRateIndex];
        portName = $"COM{portNumber}";

        try
        {
            serialPort = new SerialPort(portName, baudRate, Parity.None, 8, StopBits.One);
            // The frame is fixed at 8 data bits, no parity and one stop bit, with XON/XOFF
            // software flow control.
            serialPort.Handshake = Handshake.XOnXOff;
            // The read timeout wakes the loop every second to recheck keepReading.
            serialPort.ReadTimeout = 1000;
            serialPort.WriteTimeout = 1000;

            serialPort.Open();
            IsConnected = true;
            keepReading = true;

            // 수신은 별도 스레드에서 읽는다.
            watchThread = new Thread(ReadLoop);
            watchThread.Start();

            return true;
        }
        catch (Exception ex)
        {
            Console.WriteLine("Error opening port: " + ex.Message);
            return false;
        }
    }

    private void ReadLoop()
    {
        var buffer = new byte[80];
        while (keepReading && serialPort is not null && serialPort.IsOpen)
        {
            try
            {
                var count = serialPort.Read(buffer, 0, buffer.Length);
                if (count > 0)
                {
                    var response = Encoding.Default.GetString(buffer, 0, count);
                    Console.Write(response);
                }
            }
            catch (TimeoutException)
            {
                // 시간 초과는 무시하고 다시 읽는다.
            }
            catch (Exception ex)
            {
                Console.WriteLine("Read error: " + ex.Message);
                // Any non-timeout read error ends the thread for good; IsConnected is not changed
                // here.
                break;
            }
        }
    }

    /// <summary>데이터 보내기.</summary>
    public bool WriteCommBlock(byte[] buffer)
    {
        if (serialPort is null || !serialPort.IsOpen) return false;
        try
        {
            serialPort.Write(buffer, 0, buffer.Length);
            return true;
        }
        catch
        {
            // Write errors, including hitting the one-second write timeout, turn into false.
            return false;
        }
    }

    /// <summary>포트를 닫는다.</summary>
    public void ClosePort()
    {
        // The flags are cleared first so the read loop exits on its next pass; Join can therefore
        // wait up to the one-second read timeout before the port is closed.
        keepReading = false;
        IsConnected = false;
        try
        {
            watchThread?.Join();
            serialPort?.Close();
            serialPort?.Dispose();
        }
        catch (Exception ex)
        {
            Console.WriteLine("Close error: " + ex.Message);
        }
    }
}
