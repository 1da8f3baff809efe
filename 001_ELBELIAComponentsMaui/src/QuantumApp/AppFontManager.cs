using System.Runtime.InteropServices;
using Debug = ELBELIA.Debug.HMDebug;
using Font = Microsoft.Maui.Graphics.Font;

namespace QuantumApp;

public enum FontWeight
{
    LIGHT = 300,
    REGULAR = 400,
    SEMI_BOLD = 600,
    BOLD = 700
}

public class FontMeta
{
    public string FileName { get; set; }
    public string FontFamily { get; set; }
    public string LanguageCode { get; set; }
    public FontWeight FontWeight { get; set; }

    public FontMeta(string fileName, string fontFamily, string languageCode, FontWeight fontWeight)
    {
        FontFamily = fontFamily;
        LanguageCode = languageCode;
        FileName = fileName;
        FontWeight = fontWeight;
    }
}

public class AppFontManager
{
    public static List<FontMeta> GetFontMetas()
    {
        const int capacity = 24;
        List<FontMeta> fontMetas = new(capacity);

        CollectionsMarshal.SetCount(fontMetas, capacity);
        Span<FontMeta> span = CollectionsMarshal.AsSpan(fontMetas);
        int index = 0;

        span[index++] = new FontMeta("BaiJamjuree-Regular.ttf", "Bai Jamjuree", "en", FontWeight.REGULAR);
        span[index++] = new FontMeta("BaiJamjuree-Light.ttf", "Bai Jamjuree Light", "en", FontWeight.LIGHT);
        span[index++] = new FontMeta("BaiJamjuree-Bold.ttf", "Bai Jamjuree Bold", "en", FontWeight.BOLD);
        span[index++] = new FontMeta("BaiJamjuree-SemiBold.ttf", "Bai Jamjuree SemiBold", "en", FontWeight.SEMI_BOLD);

        span[index++] = new FontMeta("NotoSansSC-Regular.ttf", "Noto Sans SC", "zh-Hans", FontWeight.REGULAR);
        span[index++] = new FontMeta("NotoSansSC-Light.ttf", "Noto Sans SC Light", "zh-Hans", FontWeight.LIGHT);
        span[index++] = new FontMeta("NotoSansSC-Bold.ttf", "Noto Sans SC Bold", "zh-Hans", FontWeight.BOLD);
        span[index++] = new FontMeta("NotoSansSC-SemiBold.ttf", "Noto Sans SC SemiBold", "zh-Hans", FontWeight.SEMI_BOLD);

        span[index++] = new FontMeta("NotoSansTC-Regular.ttf", "Noto Sans TC", "zh-Hant", FontWeight.REGULAR);
        span[index++] = new FontMeta("NotoSansTC-Light.ttf", "Noto Sans TC Light", "zh-Hant", FontWeight.LIGHT);
        span[index++] = new FontMeta("NotoSansTC-Bold.ttf", "Noto Sans TC Bold", "zh-Hant", FontWeight.BOLD);
        span[index++] = new FontMeta("NotoSansTC-SemiBold.ttf", "Noto Sans TC SemiBold", "zh-Hant", FontWeight.SEMI_BOLD);

        span[index++] = new FontMeta("NotoSansKR-Regular.ttf", "Noto Sans KR", "ko", FontWeight.REGULAR);
        span[index++] = new FontMeta("NotoSansKR-Light.ttf", "Noto Sans KR Light", "ko", FontWeight.LIGHT);
        span[index++] = new FontMeta("NotoSansKR-Bold.ttf", "Noto Sans KR Bold", "ko", FontWeight.BOLD);
        span[index++] = new FontMeta("NotoSansKR-SemiBold.ttf", "Noto Sans KR SemiBold", "ko", FontWeight.SEMI_BOLD);

        span[index++] = new FontMeta("NotoSansJP-Regular.ttf", "Noto Sans JP", "ja", FontWeight.REGULAR);
        span[index++] = new FontMeta("NotoSansJP-Light.ttf", "Noto Sans JP Light", "ja", FontWeight.LIGHT);
        span[index++] = new FontMeta("NotoSansJP-Bold.ttf", "Noto Sans JP Bold", "ja", FontWeight.BOLD);
        span[index++] = new FontMeta("NotoSansJP-SemiBold.ttf", "Noto Sans JP SemiBold", "ja", FontWeight.SEMI_BOLD);

        span[index++] = new FontMeta("OpenSans-Regular.ttf", "Open Sans", "ru", FontWeight.REGULAR);
        span[index++] = new FontMeta("OpenSans-Light.ttf", "Open Sans Light", "ru", FontWeight.LIGHT);
        span[index++] = new FontMeta("OpenSans-Bold.ttf", "Open Sans Bold", "ru", FontWeight.BOLD);
        span[index++] = new FontMeta("OpenSans-SemiBold.ttf", "Open Sans SemiBold", "ru", FontWeight.SEMI_BOLD);

        return fontMetas;
    }

    public static void SetFontFamily(string languageCode)
    {
        Debug.Verify(Application.Current != null);

        List<FontMeta> fontMetas = GetFontMetas();

        FontMeta? pFontMetaRegular = null;
        FontMeta? pFontMetaLight = null;
        FontMeta? pFontMetaBold = null;
        FontMeta? pFontMetaSemiBold = null;

        if (fontMetas.Any(d => d.LanguageCode == languageCode))
        {
            pFontMetaRegular = fontMetas.Find(d => d.LanguageCode == languageCode && d.FontWeight == FontWeight.REGULAR);
            pFontMetaLight = fontMetas.Find(d => d.LanguageCode == languageCode && d.FontWeight == FontWeight.LIGHT);
            pFontMetaBold = fontMetas.Find(d => d.LanguageCode == languageCode && d.FontWeight == FontWeight.BOLD);
            pFontMetaSemiBold = fontMetas.Find(d => d.LanguageCode == languageCode && d.FontWeight == FontWeight.SEMI_BOLD);
        }
        else
        {
            pFontMetaRegular = fontMetas.Find(d => d.LanguageCode == "en" && d.FontWeight == FontWeight.REGULAR);
            pFontMetaLight = fontMetas.Find(d => d.LanguageCode == "en" && d.FontWeight == FontWeight.LIGHT);
            pFontMetaBold = fontMetas.Find(d => d.LanguageCode == "en" && d.FontWeight == FontWeight.BOLD);
            pFontMetaSemiBold = fontMetas.Find(d => d.LanguageCode == "en" && d.FontWeight == FontWeight.SEMI_BOLD);
        }

        Debug.Verify(pFontMetaRegular != null);
        Debug.Verify(pFontMetaLight != null);
        Debug.Verify(pFontMetaBold != null);
        Debug.Verify(pFontMetaSemiBold != null);

#if WINDOWS
#pragma warning disable 0618
        Application.Current.Resources["QEFont"] = pFontMetaRegular.FontFamily;
        Application.Current.Resources["QEFontLight"] = pFontMetaLight.FontFamily;
        Application.Current.Resources["QEFontBold"] = pFontMetaBold.FontFamily;
        Application.Current.Resources["QEFontSemiBold"] = pFontMetaSemiBold.FontFamily;
#pragma warning restore 0618
#else
        Application.Current.Resources["QEFont"] = pFontMetaRegular.FontFamily;
        Application.Current.Resources["QEFontLight"] = pFontMetaLight.FontFamily;
        Application.Current.Resources["QEFontBold"] = pFontMetaBold.FontFamily;
        Application.Current.Resources["QEFontSemiBold"] = pFontMetaSemiBold.FontFamily;
#endif
    }

    public static Font CreateFont(string fontFamily, int fontWeight)
    {
#if WINDOWS
        return new Font(fontFamily, fontWeight);
#else
        return new Font(fontFamily, fontWeight);
#endif
    }
}
