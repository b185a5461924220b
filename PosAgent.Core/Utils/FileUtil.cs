using System.IO;
using System.Text;

namespace PosAgent.Core.Utils
{
    public static class FileUtil
    {
        /// <summary>
        /// 폴더 경로 존재 유무 확인
        /// </summary>
        /// <param name="directoryPath"></param>
        /// <returns></returns>
        public static bool IsExistDirectory(string directoryPath)
        {
            return Directory.Exists(directoryPath);
        }

        /// <summary>
        /// 경로의 상위 폴더 생성 (존재 경로 없으면 생성)
        /// </summary>
        /// <param name="filePath"></param>
        public static void CreateDirectory(string filePath)
        {
            // The argument is a file path; only its parent folder is created, and a bare file name
            // gives an empty directory that CreateDirectory rejects.
            var directoryPath = Extensions.GetDirectoryPath(filePath);

            if (!IsExistDirectory(directoryPath))
            {
                Directory.CreateDirectory(directoryPath);
            }
        }
        /// <summary>
        /// 파일에 문자열 저장
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="content"></param>
        /// <param name="isAppend"></param>
        public static void SaveFile(string filePath, string content, bool isAppend = true)
        {
            // Appends are UTF-8 but overwrites use code page 949, so one file written both ways
            // mixes encodings; 949 needs the code-pages provider registered on .NET 6.
            if (isAppend)
            {
                File.AppendAllText(filePath, content, Encoding.UTF8);
            }
            else
            {
                File.WriteAllText(filePath, content, Encoding.GetEncoding(949));
            }
        }
    }
}
