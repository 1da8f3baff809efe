using QECommon;
using System.Collections.Generic;

namespace QEService
{
    public static class EqCustomIDMapper
    {
        private static readonly Dictionary<string, EqualizerCategoryType> PRODUCT_RENDER_EQ_CUSTOM_IDS = new()
        {
            { "q350",   EqualizerCategoryType.EQ_C19 },
            { "q360",   EqualizerCategoryType.EQ_C19 },
            { "q360p",  EqualizerCategoryType.EQ_C19 },
            { "q360x",  EqualizerCategoryType.EQ_C19 },

            { "q910",   EqualizerCategoryType.EQ_C10 },
            { "q910p",  EqualizerCategoryType.EQ_C10 },
            { "q910x",  EqualizerCategoryType.EQ_C10 },
            { "q910xb", EqualizerCategoryType.EQ_C10 },
        };

        /// <summary>
        /// 제품별 render EQ custom ID를 조회한다.
        /// 만약 지원되지 않는 제품이면 일반적인 EQ custom ID를 반환한다.
        /// </summary>
        /// <param name="profileProductName">프로파일 제품 폴더 이름</param>
        /// <returns>EQ custom ID</returns>
        public static EqualizerCategoryType GetCustomEQID(string profileProductName)
        {
            if (PRODUCT_RENDER_EQ_CUSTOM_IDS.TryGetValue(profileProductName, out var customID) == true)
            {
                return customID;
            }

            return EqualizerCategoryType.CUSTOM_EQ;
        }
    }
}
