using Newtonsoft.Json;

namespace PosAgent.Models.Common
{
    /// <summary>
    /// 슬라이스 페이지네이션 정보 (실제 API 응답 형태)
    /// </summary>
    public class SliceInfo
    {
        /// <summary>
        /// 현재 페이지 번호
        /// </summary>
        [JsonProperty("currentPage")]
        public int CurrentPage { get; set; }

        /// <summary>
        /// 페이지 크기
        /// </summary>
        [JsonProperty("size")]
        public int Size { get; set; }

        /// <summary>
        /// 첫 페이지 여부
        /// </summary>
        [JsonProperty("first")]
        public bool IsFirst { get; set; }

        /// <summary>
        /// 마지막 페이지 여부
        /// </summary>
        [JsonProperty("last")]
        public bool IsLast { get; set; }

        /// <summary>
        /// 빈 페이지 여부
        /// </summary>
        [JsonProperty("empty")]
        public bool IsEmpty { get; set; }
        
        /// <summary>
        /// The JSON keys are "first", "last" and "empty", unlike PageInfo's "isFirst" style, so the
        /// two classes are not interchangeable for one payload.
        /// </summary>
        public SliceInfo() { }
    }
    
    /// <summary>
    /// 페이지네이션 정보 (기존 호환성용)
    /// </summary>
    public class PageInfo
    {
        /// <summary>
        /// 전체 항목 수
        /// </summary>
        [JsonProperty("totalElements")]
        public long TotalElements { get; set; }
        
        /// <summary>
        /// 전체 페이지 수
        /// </summary>
        [JsonProperty("totalPages")]
        public int TotalPages { get; set; }
        
        /// <summary>
        /// 현재 페이지 번호
        /// </summary>
        [JsonProperty("currentPage")]
        public int CurrentPage { get; set; }
        
        /// <summary>
        /// 페이지 크기
        /// </summary>
        [JsonProperty("size")]
        public int Size { get; set; }
        
        /// <summary>
        /// 첫 페이지 여부
        /// </summary>
        [JsonProperty("isFirst")]
        public bool IsFirst { get; set; }
        
        /// <summary>
        /// 마지막 페이지 여부
        /// </summary>
        [JsonProperty("isLast")]
        public bool IsLast { get; set; }
        
        /// <summary>
        /// 빈 페이지 여부
        /// </summary>
        [JsonProperty("isEmpty")]
        public bool IsEmpty { get; set; }
        
        /// <summary>
        /// Uses "isFirst", "isLast" and "isEmpty" keys and adds totals; these must match the
        /// payload shape that is read into it.
        /// </summary>
        public PageInfo() { }
    }
}
