/*
 * Lists the products that pick their own defaults, and maps USB product ids under one vendor id to
 * display names.
 */
namespace QECommon
{
    /// <summary>
    /// Products whose names select their own defaults.
    /// </summary>
    public enum ProductId
    {
        Q950BaseStation,
        Q950XBaseStation,
    }

    /// <summary>
    /// Display names of the products by their USB ids (the ids that the product classes bind).
    /// </summary>
    public static class ProductID
    {
        /// <summary>
        /// Indexer initializers overwrite rather than throw, so a repeated key would silently keep
        /// only its last name; several ids share one name, and six of them map to the Q350
        /// constant.
        /// </summary>
        static readonly Dictionary<ushort, string> s_DisplayNames = new()
        {
            [0x2047] = ProductDisplayNames.Q350_DISPLAY_NAME, [0x206B] = ProductDisplayNames.Q350_DISPLAY_NAME,
            [0x206C] = ProductDisplayNames.Q350_DISPLAY_NAME, [0x206E] = ProductDisplayNames.Q350_DISPLAY_NAME,
            [0x206F] = ProductDisplayNames.Q350_DISPLAY_NAME, [0x20B2] = ProductDisplayNames.Q350_DISPLAY_NAME,
            [0x205C] = ProductDisplayNames.Q610_DISPLAY_NAME, [0x2069] = ProductDisplayNames.Q810_DISPLAY_NAME,
            [0x2088] = ProductDisplayNames.Q910_DISPLAY_NAME, [0x20A2] = ProductDisplayNames.Q910P_DISPLAY_NAME,
            [0x209D] = ProductDisplayNames.Q910X_DISPLAY_NAME, [0x205F] = ProductDisplayNames.QSTREAM_DISPLAY_NAME,
            [0x20B0] = ProductDisplayNames.QSTREAM_STUDIO_DISPLAY_NAME, [0x20AF] = ProductDisplayNames.QSTREAM_TALK_DISPLAY_NAME,
            [0x20ED] = ProductDisplayNames.QSTREAM_WIRELESS_DISPLAY_NAME, [0x208A] = ProductDisplayNames.QTWS_DISPLAY_NAME,
            [0x209B] = ProductDisplayNames.QTWS_DISPLAY_NAME, [0x20BE] = ProductDisplayNames.QTWS_AIR_DISPLAY_NAME,
        };

        public static string GetProductDisplayName(QEService.VID_PID id)
        {
            // Both tests must pass: VID 0x0ECB with PID 0x2047 gives the Q350 name, while any
            // other VID or an unlisted PID gives string.Empty, never null.
            return id.VID == 0x0ECB && s_DisplayNames.TryGetValue(id.PID, out var name) ? name : string.Empty;
        }
    }
}
