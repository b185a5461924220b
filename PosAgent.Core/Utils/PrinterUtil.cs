using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using SixLabors.ImageSharp.Processing;

namespace PosAgent.Core.Utils
{
    /// <summary>
    /// All methods share one static serial port helper, and each print opens and closes the port
    /// itself.
    /// </summary>
    public class PrinterUtil
    {
        private static readonly SerialPortUtil _serialPortUtil = new SerialPortUtil();

        // 본문 전송 전 한자 모드 진입 및 UTF-8 인코딩 지정, 본문 뒤 한자 모드 해제.
        private static readonly byte[] KANJI_MODE_ON = new byte[] { 0x1C, 0x26 }; // FS &
        private static readonly byte[] KANJI_ENCODING_UTF8 = new byte[] { 0x1B, 0x39, 0x01 }; // ESC 9 1
        private static readonly byte[] KANJI_MODE_OFF = new byte[] { 0x1C, 0x2E }; // FS .

        /// <summary>
        /// Must be set before printing; both default to 0.
        /// </summary>
        public static int PORT_NUM;
        public static int PORT_SPEED;

        /// <summary>문자열을 UTF-8로 인코딩해 512바이트 단위로 시리얼 전송한다.</summary>
        public static void PrintText(string content)
        {
            // The payload is built before opening the port, so an encoding failure leaves the port
            // untouched.
            byte[] payload = BuildTextPayload(content);

            // A port that fails to open silently drops the print.
            if (!_serialPortUtil.OpenPort(PORT_NUM, PORT_SPEED))
            {
                return;
            }

            // Sent in 512-byte chunks with 50 ms gaps so the printer's receive buffer is not
            // overrun; the 200 ms wait lets the last chunk drain before closing.
            const int chunkSize = 512;
            for (int i = 0; i < payload.Length; i += chunkSize)
            {
                int take = Math.Min(chunkSize, payload.Length - i);
                var chunk = new byte[take];
                Array.Copy(payload, i, chunk, 0, take);
                _serialPortUtil.WriteCommBlock(chunk);
                Thread.Sleep(50);
            }

            Thread.Sleep(200);
            _serialPortUtil.ClosePort();
        }

        /// <summary>한자 모드(FS &amp;)와 UTF-8 인코딩(ESC 9 1)을 켠 뒤 본문, 끝에 한자 모드 해제(FS .)를 붙인다.</summary>
        private static byte[] BuildTextPayload(string content)
        {
            byte[] utf8 = Encoding.UTF8.GetBytes(content);
            // Total is 2 + 3 + body + 2 bytes, e.g. a 10-byte UTF-8 body gives 17.
            byte[] buf = new byte[KANJI_MODE_ON.Length + KANJI_ENCODING_UTF8.Length + utf8.Length + KANJI_MODE_OFF.Length];
            int offset = 0;
            Buffer.BlockCopy(KANJI_MODE_ON, 0, buf, offset, KANJI_MODE_ON.Length);
            offset += KANJI_MODE_ON.Length;
            Buffer.BlockCopy(KANJI_ENCODING_UTF8, 0, buf, offset, KANJI_ENCODING_UTF8.Length);
            offset += KANJI_ENCODING_UTF8.Length;
            Buffer.BlockCopy(utf8, 0, buf, offset, utf8.Length);
            offset += utf8.Length;
            Buffer.BlockCopy(KANJI_MODE_OFF, 0, buf, offset, KANJI_MODE_OFF.Length);
            return buf;
        }

        /// <summary>바이트 배열을 그대로 1024바이트 단위로 시리얼 전송한다.</summary>
        public static void PrintRaw(byte[] bytes)
        {
            if (!_serialPortUtil.OpenPort(PORT_NUM, PORT_SPEED))
            {
                return;
            }

            // Raw data goes as-is in 1024-byte chunks, without the kanji mode wrapping that text
            // gets.
            const int chunkSize = 1024;
            for (int i = 0; i < bytes.Length; i += chunkSize)
            {
                int take = Math.Min(chunkSize, bytes.Length - i);
                var chunk = new byte[take];
                Array.Copy(bytes, i, chunk, 0, take);
                _serialPortUtil.WriteCommBlock(chunk);
                Thread.Sleep(50);
            }

            Thread.Sleep(200);
            _serialPortUtil.ClosePort();
        }

        /// <summary>이미지 파일을 래스터 이미지로 변환해 가운데 정렬로 전송하고, 마지막에 줄바꿈 두 번.</summary>
        public static void PrintBitmap(string filePath)
        {
            // 파일 존재 확인
            if (!File.Exists(filePath))
            {
                return;
            }

            // Any failure, including a bad image file, is swallowed and nothing is printed.
            try
            {
                // ESC/POS 기준: 래스터 이미지 전송 직전 ESC a 1(중앙정렬) 주입
                List<byte> finalBuffer = new List<byte>();

                // 1. 강제 가운데 정렬 시작
                finalBuffer.AddRange(new byte[] { 0x1B, 0x61, 0x01 });

                // 2. 이미지 바이트 데이터 이어 붙이기
                finalBuffer.AddRange(GetImageSharpData(filePath));

                // 3. 이미지 뒤 개행 두 번
                finalBuffer.AddRange(new byte[] { 0x0A, 0x0A });

                byte[] bytes = finalBuffer.ToArray();

                // The image is converted before the port is opened, so a load failure never holds
                // the port.
                if (!_serialPortUtil.OpenPort(PORT_NUM, PORT_SPEED))
                {
                    return;
                }

                const int chunkSize = 1024;
                for (int i = 0; i < bytes.Length; i += chunkSize)
                {
                    int take = Math.Min(chunkSize, bytes.Length - i);
                    var chunk = new byte[take];
                    Array.Copy(bytes, i, chunk, 0, take);
                    _serialPortUtil.WriteCommBlock(chunk);
                    Thread.Sleep(50);
                }

                Thread.Sleep(200);
                _serialPortUtil.ClosePort();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// ImageSharp를 사용하여 1비트 흑백 처리 및 래스터(GS v 0) 포맷 변환
        /// </summary>
        private static byte[] GetImageSharpData(string filePath)
        {
            using (var imageInput = SixLabors.ImageSharp.Image.Load<SixLabors.ImageSharp.PixelFormats.Rgba32>(filePath))
            {
                int width = imageInput.Width;
                int height = imageInput.Height;

                // 1바이트 = 8픽셀 이므로 가로 크기를 8로 나눈 값 (올림 처리)
                int widthBytes = (width + 7) / 8;

                List<byte> rasterBytes = new List<byte>();

                // 래스터 이미지 명령 헤더: GS v 0 m xL xH yL yH
                rasterBytes.Add(0x1D);
                rasterBytes.Add(0x76);
                rasterBytes.Add(0x30);
                rasterBytes.Add(0x00);
                // Low byte then high byte, so width and height above 65535 would be truncated.
                rasterBytes.Add((byte)(widthBytes % 256));
                rasterBytes.Add((byte)(widthBytes / 256));
                rasterBytes.Add((byte)(height % 256));
                rasterBytes.Add((byte)(height / 256));

                for (int y = 0; y < height; y++)
                {
                    for (int xByte = 0; xByte < widthBytes; xByte++)
                    {
                        byte currentByte = 0;
                        for (int bitIndex = 0; bitIndex < 8; bitIndex++)
                        {
                            int x = xByte * 8 + bitIndex; // 실제 픽셀 X 좌표
                            if (x < width)
                            {
                                // Alpha is ignored, so transparent pixels print according to their
                                // RGB values.
                                Rgba32 pixel = imageInput[x, y];

                                // ITU-R BT.709 휘도 + 임계값 128: 어두운 픽셀이면 비트 1(검정)
                                if ((0.2126f * pixel.R + 0.7152f * pixel.G + 0.0722f * pixel.B) < 128f)
                                {
                                    // The most significant bit is the leftmost pixel in each group
                                    // of 8.
                                    currentByte |= (byte)(1 << (7 - bitIndex));
                                }
                            }
                        }
                        rasterBytes.Add(currentByte);
                    }
                }

                return rasterBytes.ToArray();
            }
        }
    }
}
