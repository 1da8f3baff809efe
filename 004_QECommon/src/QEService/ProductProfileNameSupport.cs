/*
 * Maps product names to profile folder names in one static dictionary. Several products share a
 * folder, so the map is many-to-one: Q360X and Q360XB both give "q360x", and QOne and QOne_P1 both
 * give "qone". The dictionary uses the default string comparer, so keys are case-sensitive and
 * "q360" would not find the "Q360" entry.
 */
using System.Collections.Generic;

namespace QEService
{
	/// <summary>
	/// 프로휴트 이름 > profile folder 이름 매핑 정보를 관리
	/// </summary>
	public static class ProductProfileNameSupport
	{
		#region 매핑 정보

		/// <summary>
		/// Folder names do not always follow the key: Q350T maps to "q350" while Q350B keeps
		/// "q350b", and Q400B shares "q400".
		/// </summary>
		public static readonly Dictionary<string, string> PRODUCT_NAME_LIST = new()
		{
			{ "AUX_DEVICE", "qaux" },
			{ "Q50C", "q50c" },
			{ "Q300", "q300" },
			{ "Q350B", "q350b" },
			{ "Q350T", "q350" },
			{ "Q360", "q360" },
			{ "Q360P", "q360p" },
			{ "Q360X", "q360x" },
			{ "Q360XB", "q360x" },
			{ "Q400", "q400" },
			{ "Q400B", "q400" },
			{ "Q520", "q520" },
			{ "Q520X", "q520x" },
			{ "Q600", "q600" },
			{ "Q610", "q610" },
			{ "Q650", "q650" },
			{ "Q650X", "q650x" },
			{ "Q800", "q800" },
			{ "Q810", "q810" },
			{ "Q850", "q850" },
			{ "Q910", "q910" },
			{ "Q910P", "q910p" },
			{ "Q910X", "q910x" },
			{ "Q910XB", "q910xb" },
			{ "Q950", "q950" },
			{ "Q950X", "q950x" },
			{ "Q950BaseStation", "q950bs" },
			{ "Q950XBaseStation", "q950xbs" },
			{ "QOne", "qone" },
			{ "QOne_P1", "qone" },
			{ "QStream", "qstream" },
			{ "QStreamTalk", "qstreamtalk" },
			{ "QStreamStudio", "qstreamstudio" },
			{ "QStreamWireless", "qstreamwireless" },
			{ "QTWS", "qtws" },
			{ "QTWSCN", "qtwscn" },
			{ "QTWSAir", "qtwsair" },
        };
        #endregion
    }
}
