namespace PosAgent.Core.Utils
{
    public static class Extensions
    {
        /// <summary>
        /// 주어진 경로 문자열에서 디렉터리 부분만 추출합니다.
        /// </summary>
        /// <param name="path">입력 경로 (예: "C:/folder/subfolder/file.txt")</param>
        /// <returns>디렉터리 경로 (예: "C:/folder/subfolder")</returns>
        public static string GetDirectoryPath(this string path)
        {
            return System.IO.Path.GetDirectoryName(path);
        }

        /// <summary>
        /// 전화번호 10~12자리 문자열을 하이픈 넣어서 반환
        /// </summary>
        /// <param name="phoneNo"></param>
        /// <returns></returns>
        public static string PutDashOnPhoneNo(this string phoneNo)
        {
            if (string.IsNullOrEmpty(phoneNo))
            {
                return string.Empty;
            }

            if (phoneNo.Length == 10)
            {
                // 10 digits split 2-4-4, e.g. "0212345678" becomes "02-1234-5678"; the second
                // index counts the first inserted dash.
                return phoneNo.Insert(2, "-").Insert(7, "-");
            }
            else if (phoneNo.Length == 11)
            {
                // 11 digits split 3-4-4 and 12 digits split 4-4-4; other lengths are returned
                // unchanged.
                return phoneNo.Insert(3, "-").Insert(8, "-");
            }
            else if (phoneNo.Length == 12)
            {
                return phoneNo.Insert(4, "-").Insert(9, "-");
            }

            return phoneNo;
        }

        /// <summary>
        /// 전화번호 10~11자리의 휴대폰번호 마스킹하고 대시 넣어서 반환
        /// </summary>
        /// <param name="phoneNo"></param>
        /// <returns></returns>
        public static string MaskAndDashPhoneNo(this string phoneNo)
        {
            if (string.IsNullOrEmpty(phoneNo))
            {
                return string.Empty;
            }

            if (phoneNo.Length == 11)
            {
                // 11 digits keep the first 3 and last 4, e.g. "01012345678" becomes
                // "010-****-5678".
                return $"{phoneNo.Substring(0, 3)}****{phoneNo.Substring(7, 4)}".Insert(3, "-").Insert(8, "-");
            }
            else if (phoneNo.Length == 10)
            {
                // 10 digits keep the first 3 and last 4, e.g. "0111234567" becomes "011-***-4567".
                return $"{phoneNo.Substring(0, 3)}***{phoneNo.Substring(6, 4)}".Insert(3, "-").Insert(7, "-");
            }

            return phoneNo;
        }
    }
}
