/*
 * Helpers for MAUI ICanvas and SkiaSharp SKCanvas that draw bordered rounded backgrounds, circles
 * and shadowed bricks, measure text, and lay text out into lines. Text drawing follows three
 * paths. DrawText splits text with SplitTextIntoLines, one character at a time, or with
 * SplitTextIntoLinesWithWordWrap, which calls SplitLongWord for words too wide to fit; it then
 * caps the line count and puts an ellipsis on the last drawn line. Each DrawElideText overload
 * turns the first line's fitting width into a character count and wraps at spaces within that
 * count, while DrawElideText2 shortens the text to one line through StringTruncateByPixel.
 */
using Microsoft.Maui.Graphics;
using SkiaSharp;
using ELBELIA.Debug;
using ELBELIA.Components.Maui.Interfaces;

namespace ELBELIA.Components.Maui.Extensions;

/// <summary>
/// All members are static and keep no state; the ICanvas drawing methods set fill, stroke or shadow
/// properties on the canvas, and those settings are still in place when the caller draws next.
/// </summary>
public static class CanvasExtension
{
    /// <summary>
    /// Fills and then strokes a rounded rectangle using the element's colours, border width and
    /// corner radius.
    /// </summary>
    internal static void DrawBackground(this ICanvas canvas, IBackElement element, RectF rect)
    {
        canvas.FillColor = element.BackColor;
        canvas.StrokeSize = element.BorderWidth;
        canvas.StrokeColor = element.BorderColor;
        // A stroke is centred on its path, so insetting by the border width keeps the whole border
        // inside the bounds; e.g. a 100x40 rect with BorderWidth 2 becomes (x+2, y+2, 96x36).
        // RectF is a struct, so the caller's rect is unchanged.
        rect.X += element.BorderWidth;
        rect.Y += element.BorderWidth;
        rect.Width -= element.BorderWidth * 2;
        rect.Height -= element.BorderWidth * 2;
        // Fill comes first so the border stroke is painted over the fill edge.
        canvas.FillRoundedRectangle(rect, element.CornerRadius);
        canvas.DrawRoundedRectangle(rect, element.CornerRadius);
    }

    /// <summary>
    /// Builds the circle as a path so the same outline can be filled and then stroked on top.
    /// </summary>
    internal static void DrawCircle(this ICanvas canvas, float cx, float cy, float radius, float strokeSize, Color strokeColor, Color fillColor)
    {
        PathF path = new PathF();
        path.AppendCircle(cx, cy, radius);
        canvas.StrokeColor = strokeColor;
        canvas.StrokeSize = strokeSize;
        canvas.FillColor = fillColor;
        canvas.FillPath(path);
        canvas.DrawPath(path);
    }

    internal static void DrawBrick(this ICanvas canvas, Color backColor, Color shaowColor, float blur, float cornerRadius, Rect rect)
    {
        // 绘制方砖样式
        canvas.FillColor = backColor;
        // A zero offset places the blurred shadow evenly around every edge; after the fill the
        // shadow is reset to transparent with zero blur so later drawing on this canvas gets no
        // shadow.
        canvas.SetShadow(new SizeF(0), blur, shaowColor);

        // 绘制方砖样式的矩形按钮（圆角矩形）
        canvas.FillRoundedRectangle((float)rect.X, (float)rect.Y, (float)rect.Width, (float)rect.Height, cornerRadius); // 绘制圆角矩形

        // 清除阴影设置（如果需要）
        canvas.SetShadow(new SizeF(0, 0), 0, new Color(0, 0, 0, 0));
    }

    /// <summary>
    /// The canvas argument is ignored and measurement goes through SkiaSharp; this overload differs
    /// from the ICanvas GetStringSize(text, IFont, size) used by the layout methods below.
    /// </summary>
    internal static Size GetStringSize(this ICanvas canvas, string text, string fontFamily, int fontWeight, float fontSize)
    {
        return GetStringSize(text, fontFamily, fontWeight, fontSize);
    }

    internal static Size GetStringSize(string text, string fontFamily, int fontWeight, float fontSize)
    {
        using SKPaint paint = new SKPaint();
        paint.IsAntialias = true;
        paint.FilterQuality = SKFilterQuality.High;
        paint.TextSize = fontSize;
        using SKTypeface typeface = SKTypeface.FromFamilyName(fontFamily, (SKFontStyleWeight)fontWeight, SKFontStyleWidth.Normal, SKFontStyleSlant.Upright);
        paint.Typeface = typeface;
        SKRect rect = new SKRect();
        // MeasureText fills rect with the ink bounds of the glyphs, so the returned height is that
        // of the drawn glyphs rather than a line height.
        paint.MeasureText(text, ref rect);
        return new Size((float)rect.Width, rect.Height);
    }

    /// <summary>
    /// Wraps text into lines of about fontSize height and shortens the last line with dots when the
    /// text does not all fit; if the first line already fits, the text is drawn once with the given
    /// alignments.
    /// </summary>
    public static void DrawElideText(this ICanvas canvas, string text, float x, float y, float width, float height, IFont font, float fontSize, HorizontalAlignment horizontalAlignment, VerticalAlignment verticalAlignment, TextFlow textFlow = TextFlow.ClipBounds, float lineSpacingAdjustment = 0f, bool bAutoWarp = true)
    {
        long len = text.Length;
        // Finds the first prefix length whose width exceeds width; e.g. if "abcd" fits and "abcde"
        // does not, len becomes 5 and is then used as the character count j for every line.
        for (int i = 0; i < text.Length; ++i)
        {
            if (canvas.GetStringSize(text.Substring(0, i), font, fontSize).Width > width)
            {
                len = i;
                break;
            }
        }

        if (len < text.Length)
        {
            List<string> list = new List<string>();
            float line_height = fontSize;
            // The number of lines is the box height divided by fontSize, rounded down.
            int maxRenderLine = (int)(height / line_height);
            int begin_index = 0;
            int last_space_index = 0;
            int j = (int)len;
            // limit_index is the index at which the current line is cut, j - 1 characters past its
            // start.
            int limit_index = j - 1;
            bool bEnter = false;
            bool flag_render_elide = false;
            for (int i = 0; i < text.Length; ++i)
            {
                if (text[i] == ' ')
                {
                    last_space_index = i;
                    bEnter = true;
                }

                if (i == limit_index)
                {
                    int nextBeginIndex;
                    int nextLastSpaceIndex;
                    // If a space was seen on this line, the line ends before that space; otherwise
                    // it ends before character i, which moves to the next line.
                    if (bEnter)
                    {
                        nextBeginIndex = last_space_index;
                        nextLastSpaceIndex = last_space_index + 1;
                    }
                    else
                    {
                        nextBeginIndex = i;
                        nextLastSpaceIndex = i;
                    }

                    list.Add(text.Substring(begin_index, nextBeginIndex - begin_index));
                    if (list.Count == maxRenderLine || !bAutoWarp)
                    {
                        flag_render_elide = (nextLastSpaceIndex < text.Length);
                        break;
                    }
                    else
                    {
                        // Trace with j = 8 and "hello world foo bar": the first cut at index 7
                        // adds "hello", the next cut at 13 adds " world", and 12 + 8 reaches the
                        // end, so "foo bar" becomes the last line.
                        if (nextLastSpaceIndex + j >= text.Length - 1)
                        {
                            string last_line = text.Substring(nextLastSpaceIndex, text.Length - nextLastSpaceIndex);
                            if (last_line.Length <= 0)
                            {
                                break;
                            }
                            list.Add(text.Substring(nextLastSpaceIndex, text.Length - nextLastSpaceIndex));
                            flag_render_elide = (canvas.GetStringSize(list[list.Count - 1], font, fontSize).Width > width);
                            break;
                        }
                        else
                        {
                            // The next line begins at the space (or at the cut character), and the
                            // loop's ++i then continues scanning from the following index.
                            if (bEnter)
                            {
                                i = last_space_index;
                            }
                            last_space_index = i;
                            begin_index = i;
                            limit_index = last_space_index + j;
                            bEnter = false;
                        }
                    }
                }
            }

            int count = list.Count;
            if (flag_render_elide)
            {
                // Measures how many characters of the last line fit, then makes room for three
                // dots by dropping three characters; e.g. 15 fitting characters keep 12 and add
                // "...".
                string last_string = list[list.Count - 1];
                len = last_string.Length;
                for (int i = 0; i < last_string.Length; ++i)
                {
                    if (canvas.GetStringSize(last_string.Substring(0, i), font, fontSize).Width > width)
                    {
                        len = i;
                        break;
                    }
                }
                HMDebug.Verify(len >= 0);
                if (list[list.Count - 1].Length + 3 > len)
                {
                    // With fewer than three fitting characters the line becomes that many dots
                    // alone.
                    if (len < 3)
                    {
                        string line = list[list.Count - 1];
                        line = new string('.', (int)len);
                        list[list.Count - 1] = line;
                    }
                    else
                    {
                        list[list.Count - 1] = list[list.Count - 1].Substring(0, (int)len - 3);
                        list[list.Count - 1] += "...";
                    }
                }
            }

            float render_y = y;
            // Each line is top-aligned in a box 4 pixels taller than fontSize, and lines are
            // spaced fontSize apart.
            for (int i = 0; i < count; ++i)
            {
                canvas.DrawString(list[i], x, render_y, width, line_height + 4, horizontalAlignment, VerticalAlignment.Top, textFlow, lineSpacingAdjustment);
                render_y += line_height;
            }
        }
        else
        {
            canvas.DrawString(text, x, y, width, height, horizontalAlignment, verticalAlignment, textFlow, lineSpacingAdjustment);
        }
    }

    /// <summary>
    /// Returns input unchanged if it fits within pixelLength minus a 2-pixel margin; otherwise
    /// tries shorter prefixes from the longest down.
    /// </summary>
    public static string StringTruncateByPixel(string input, ICanvas canvas, IFont font, float fontSize, float pixelLength)
    {
        if (canvas.GetStringSize(input, font, fontSize).Width <= pixelLength - 2) return input;
        // The first fitting prefix with "..." appended is returned, so the result keeps as many
        // characters as possible; the i = 0 attempt is "..." alone.
        for (int i = input.Length - 1; i >= 0; --i)
        {
            string temp_str = input.Substring(0, i) + "...";
            if (canvas.GetStringSize(temp_str, font, fontSize).Width <= pixelLength - 2)
                return temp_str;
        }

        // "..." is returned even when it does not fit the width itself.
        return "...";
    }

    /// <summary>
    /// Single-line form: the text is cut to fit width with a trailing "..." and drawn once with the
    /// given alignments.
    /// </summary>
    public static void DrawElideText2(this ICanvas canvas, string text, float x, float y, float width, float height, IFont font, float fontSize, HorizontalAlignment horizontalAlignment, VerticalAlignment verticalAlignment, TextFlow textFlow = TextFlow.ClipBounds, float lineSpacingAdjustment = 0f)
    {
        string elide_text = StringTruncateByPixel(text, canvas, font, fontSize, width);
        canvas.DrawString(elide_text, x, y, width, height, horizontalAlignment, verticalAlignment, textFlow, lineSpacingAdjustment);
    }

    /// <summary>
    /// SkiaSharp form of the wrapping logic; it draws through the paint, so the paint's TextAlign
    /// and TextSize control placement and line height.
    /// </summary>
    public static void DrawElideText(this SKCanvas canvas, string text, SKPaint paint, float x, float y, float width, float height, bool bAutoWarp = true)
    {
        // Shrinks the box by 1 pixel on every side before measuring and drawing.
        x += 1;
        y += 1;
        width -= 2;
        height -= 2;
        // BreakText gives the number of characters that fit in width; that count becomes the
        // per-line character limit j.
        long len = paint.BreakText(text, width);
        if (len < text.Length)
        {
            List<string> list = new List<string>();
            float line_height = paint.TextSize;
            int maxRenderLine = (int)(height / line_height);
            int begin_index = 0;
            int last_space_index = 0;
            int j = (int)len;
            int limit_index = j - 1;
            bool bEnter = false;
            bool flag_render_elide = false;
            int nextBeginIndex;
            int nextLastSpaceIndex;
            for (int i = 0; i < text.Length; ++i)
            {
                if (text[i] == ' ')
                {
                    last_space_index = i;
                    bEnter = true;
                }

                if (i == limit_index)
                {
                    if (bEnter)
                    {
                        nextBeginIndex = last_space_index;
                        nextLastSpaceIndex = last_space_index + 1;
                    }
                    else
                    {
                        // Unlike the ICanvas overload, a line with no space keeps character i, so
                        // it holds exactly j characters.
                        nextBeginIndex = i + 1;
                        nextLastSpaceIndex = i + 1;
                    }

                    list.Add(text.Substring(begin_index, nextBeginIndex - begin_index));
                    if (list.Count == maxRenderLine || !bAutoWarp)
                    {
                        flag_render_elide = (nextLastSpaceIndex < text.Length);
                        break;
                    }
                    else
                    {
                        // Trace with j = 8 and "hello world foo bar": lines "hello" and "world"
                        // are cut at spaces, then 12 + 8 >= 19, so "foo bar" is added as the last
                        // line.
                        if (nextLastSpaceIndex + j >= text.Length)
                        {
                            string last_line = text.Substring(nextLastSpaceIndex, text.Length - nextLastSpaceIndex);
                            if (last_line.Length <= 0)
                            {
                                break;
                            }
                            list.Add(text.Substring(nextLastSpaceIndex, text.Length - nextLastSpaceIndex));
                            flag_render_elide = (paint.MeasureText(list[list.Count - 1]) > width);
                            break;
                        }
                        else
                        {
                            // Setting i one below the new start lets ++i land on it; the space
                            // itself is skipped, so lines do not begin with it.
                            i = nextLastSpaceIndex - 1;
                            begin_index = nextLastSpaceIndex;
                            last_space_index = 0;
                            limit_index = nextLastSpaceIndex + j - 1;
                            bEnter = false;
                        }
                    }
                }
            }

            int count = list.Count;
            if (flag_render_elide)
            {
                // The last line is cut to its fitting count minus three, never below zero, and
                // "..." is always appended.
                len = paint.BreakText(list[list.Count - 1], width);
                if (list[list.Count - 1].Length + 3 > len)
                {
                    list[list.Count - 1] = list[list.Count - 1].Substring(0, System.Math.Max((int)len - 3, 0));
                }
                list[list.Count - 1] += "...";
            }

            // DrawText uses x as the anchor and y as the baseline, so centred text moves x to the
            // box middle and centres the block; e.g. 3 lines of 16 in a 60-high box move y down by
            // (60 - 32) / 2 = 14.
            if (paint.TextAlign == SKTextAlign.Center)
            {
                x += width / 2;
                y += (height - (count - 1) * line_height) / 2;
            }
            float render_y = y;
            for (int i = 0; i < count; ++i)
            {
                canvas.DrawText(list[i], x, render_y, paint);
                render_y += line_height;
            }
        }
        else
        {
            // A single centred line puts its baseline at the vertical middle of the box.
            if (paint.TextAlign == SKTextAlign.Center)
            {
                x += width / 2;
                y += height / 2;
            }
            canvas.DrawText(text, x, y, paint);
        }
    }

    /// <summary>
    /// Splits text greedily by characters, with no regard for words; e.g. if four characters fit,
    /// "abcdef" gives "abcd" and "ef". Empty text gives an empty array, and maxWidth must be
    /// positive, which HMDebug.Verify checks.
    /// </summary>
    public static string[] SplitTextIntoLines(this ICanvas canvas, string text, float maxWidth, IFont font, float fontSize)
    {
        HMDebug.Verify(maxWidth > 0);

        List<string> lines = new List<string>();
        string currentLine = "";

        for (int i = 0; i < text.Length; i++)
        {
            currentLine += text[i];
            SizeF textSize = canvas.GetStringSize(currentLine, font, fontSize);
            // A line that exactly reaches maxWidth is closed, and the next character starts a new
            // line.
            if (textSize.Width == maxWidth)
            {
                lines.Add(currentLine);
                currentLine = "";
            }
            else if (textSize.Width > maxWidth)
            {
                // When the width is exceeded, the character just added is removed from this line
                // and starts the next one.
                currentLine = currentLine.Substring(0, currentLine.Length - 1);
                lines.Add(currentLine);
                currentLine = text.Substring(i, 1);
            }

            if (i == text.Length - 1 && currentLine.Length > 0)
            {
                lines.Add(currentLine);
            }
        }

        return lines.ToArray();
    }

    /// <summary>
    /// Wraps at spaces, keeping whole words where they fit; null, empty or all-space text gives an
    /// empty array.
    /// </summary>
    public static string[] SplitTextIntoLinesWithWordWrap(this ICanvas canvas, string? text, float maxWidth, IFont font, float fontSize)
    {
        if (string.IsNullOrEmpty(text))
        {
            return Array.Empty<string>();
        }

        List<string> lines = new List<string>();
        // Empty entries are dropped, so runs of spaces collapse to one and leading or trailing
        // spaces vanish.
        string[] words = text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        System.Text.StringBuilder currentLine = new System.Text.StringBuilder();

        foreach (string word in words)
        {
            SizeF wordSize = canvas.GetStringSize(word, font, fontSize);

            if (wordSize.Width > maxWidth)
            {
                // If a single word is too long, split it into smaller parts
                if (currentLine.Length > 0)
                {
                    lines.Add(currentLine.ToString());
                    currentLine.Clear();
                }

                // All parts but the last become full lines; the last stays in currentLine so the
                // next words can join it. Words come from a split without empty entries, so
                // SplitLongWord returns at least one part and Last() has an element.
                string[] wordParts = SplitLongWord(canvas, word, maxWidth, font, fontSize);
                lines.AddRange(wordParts.Take(wordParts.Length - 1));
                currentLine.Append(wordParts.Last());
            }
            else
            {
                string tempLine = currentLine.Length == 0 ? word : currentLine + " " + word;
                SizeF tempSize = canvas.GetStringSize(tempLine, font, fontSize);

                // A word that does not fit on an empty line is still placed there, so every line
                // holds at least one word.
                if (tempSize.Width > maxWidth && currentLine.Length > 0)
                {
                    // Wrap the line if adding the next word exceeds maxWidth
                    lines.Add(currentLine.ToString());
                    currentLine.Clear();
                    currentLine.Append(word);
                }
                else
                {
                    if (currentLine.Length > 0)
                    {
                        currentLine.Append(" ");
                    }
                    currentLine.Append(word);
                }
            }
        }

        // Add the last line
        if (currentLine.Length > 0)
        {
            lines.Add(currentLine.ToString());
        }

        return lines.ToArray();
    }

    /// <summary>
    /// Greedily breaks one word into pieces that each fit maxWidth; a single character wider than
    /// maxWidth still forms a piece of its own, because a piece is only closed when it is
    /// non-empty.
    /// </summary>
    public static string[] SplitLongWord(this ICanvas canvas, string longWord, float maxWidth, IFont font, float fontSize)
    {
        List<string> wordParts = new List<string>();
        System.Text.StringBuilder part = new System.Text.StringBuilder();

        foreach (char character in longWord)
        {
            string tempPart = part.ToString() + character;
            SizeF partSize = canvas.GetStringSize(tempPart, font, fontSize);

            if (partSize.Width > maxWidth && part.Length > 0)
            {
                wordParts.Add(part.ToString());
                part.Clear();
            }
            part.Append(character);
        }

        if (part.Length > 0)
        {
            wordParts.Add(part.ToString());
        }

        return wordParts.ToArray();
    }

    /// <summary>
    /// maxLines 0 means no limit; null or empty text draws nothing. Lines are fontSize + 3 apart
    /// plus lineSpacingAdjustment, and the last drawn line gets the ellipsis only when lines were
    /// cut off.
    /// </summary>
    public static void DrawText(this ICanvas canvas, string? text, float x, float y, float width, float height, IFont font, float fontSize, HorizontalAlignment horizontalAlignment, VerticalAlignment verticalAlignment, TextFlow textFlow = TextFlow.ClipBounds, float lineSpacingAdjustment = 0f, int maxLines = 0, string ellipsis = "...", bool bWordWrap = false)
    {
        HMDebug.Verify(maxLines >= 0);

        if (string.IsNullOrEmpty(text))
        {
            return;
        }

        float maxWidth = width; // 最大行宽
        string[] lines = bWordWrap ? SplitTextIntoLinesWithWordWrap(canvas, text, maxWidth, font, fontSize) : SplitTextIntoLines(canvas, text, maxWidth, font, fontSize);
        // Caps the drawn lines; exceedMaxLines then records that some lines were left out.
        int linesToDraw = maxLines == 0 ? lines.Length : System.Math.Min(lines.Length, maxLines);
        bool exceedMaxLines = linesToDraw < lines.Length;
        float lineHeight = fontSize + 3; // 行高

        // 根据垂直对齐方式调整起始y坐标
        float startY = y;
        // maxWidth was already taken from width, so splitting and ellipsis fitting use the
        // original width, and only the drawing box is one pixel wider.
        width += 1; //跟前端统一，多加 1 个像素

        // Centre and Bottom move the block only when it is shorter than the box; e.g. fontSize 14
        // gives 17 per line, 3 lines total 51, and a height of 80 centres at startY + 14.5. Taller
        // text starts at y and runs past the bottom.
        if (verticalAlignment == VerticalAlignment.Center)
        {
            float totalTextHeight = (lineHeight + lineSpacingAdjustment) * linesToDraw;
            if (height > totalTextHeight)
            {
                startY += (height - totalTextHeight) / 2;
            }
        }
        else if (verticalAlignment == VerticalAlignment.Bottom)
        {
            float totalTextHeight = (lineHeight + lineSpacingAdjustment) * linesToDraw;
            if (height > totalTextHeight)
            {
                startY += height - totalTextHeight;
            }
        }

        for (int i = 0; i < linesToDraw; i++)
        {
            string lineToDraw = lines[i];

            // 如果是最后一行且超过最大行数，处理省略号逻辑
            if (i == linesToDraw - 1 && exceedMaxLines)
            {
                // 动态检测省略号长度是否适配
                string truncatedLine = lineToDraw + ellipsis;

                // 确保省略号完整且适配宽度
                int trimAmount = 1; // 默认一次移除一个字符
                int ellipsisTrim = 1; // 独立控制省略号的裁剪量

                while (true)
                {
                    // 检测整行的宽度
                    if (canvas.GetStringSize(truncatedLine, font, fontSize).Width <= maxWidth)
                    {
                        lineToDraw = truncatedLine;
                        break;
                    }

                    // 如果整行文本不适配，先减少原始文本部分
                    if (lineToDraw.Length > trimAmount)
                    {
                        // Trimming always counts from the untrimmed line, so for "abcdef" the
                        // attempts run "abcdef...", "abcde...", and so on down to "a...".
                        truncatedLine = lineToDraw.Substring(0, lineToDraw.Length - trimAmount) + ellipsis;
                        trimAmount++;
                    }
                    else if (ellipsis.Length > ellipsisTrim)
                    {
                        // 如果没有足够的原始文本可以移除，则逐步减少省略号的字符数
                        truncatedLine = ellipsis.Substring(0, ellipsis.Length - ellipsisTrim); // 逐步减少省略号字符
                        // Once only one character of text is left, text is dropped and the
                        // ellipsis itself is shortened, "..." to ".." to ".", without ever
                        // becoming empty.
                        ellipsisTrim++;
                    }
                    else
                    {
                        // When neither fits, lineToDraw keeps its untrimmed value and is drawn
                        // without an ellipsis.
                        break; // 如果文本和省略号都不适配，终止
                    }
                }
            }

            // 绘制单行文本
            canvas.DrawString(lineToDraw, x, startY, width, lineHeight, horizontalAlignment, verticalAlignment, textFlow, lineSpacingAdjustment);
            // Each line is also aligned vertically inside its own lineHeight box before moving
            // down by lineHeight plus the adjustment.
            startY += lineHeight + lineSpacingAdjustment; // 调整y坐标
        }
    }
}
