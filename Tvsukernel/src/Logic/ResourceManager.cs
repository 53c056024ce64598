/*
 * Serves the program's texts by key. The first GetString call reads every KEY=text line of an
 * embedded resource into a dictionary, and later calls use that dictionary. The overload with args
 * passes the text to string.Format, and MeasureTextSize lays out text in the system message font.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Media;

namespace Tvsukernel.Logic
{
    /// <summary>
    /// The program's texts, read from the KEY=text lines of Texts.txt, embedded in the program.
    /// </summary>
    public static class ResourceManager
    {
        private const string TEXTS_RESOURCE = "Tvsukernel.Texts.txt";
        /// <summary>
        /// Null until the first lookup; it is assigned only after the whole resource was read, so a
        /// failed read leaves it null for the next call.
        /// </summary>
        private static Dictionary<string, string> texts;

        public static string ProductName
        {
            get { return GetString("PRODUCT_NAME"); }
        }

        public static string GetString(string key)
        {
            if (texts == null)
            {
                Dictionary<string, string> read = new Dictionary<string, string>();
                Stream stream = typeof(ResourceManager).Assembly.GetManifestResourceStream(TEXTS_RESOURCE);
                if (stream == null)
                {
                    throw new FileNotFoundException("The texts are missing from the program.", TEXTS_RESOURCE);
                }
                using (StreamReader reader = new StreamReader(stream))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        int equals = line.IndexOf('=');
                        // Lines with no '=' or beginning with one are skipped; only the first '='
                        // splits, so a text may hold more, and a later duplicate key replaces the
                        // earlier one.
                        if (equals > 0)
                        {
                            // The two characters backslash and n become a line break; e.g. the
                            // line A=x\ny stores x, a new line, then y.
                            read[line.Substring(0, equals)] = line.Substring(equals + 1).Replace("\\n", "\n");
                        }
                    }
                }
                texts = read;
            }
            // An unknown key throws KeyNotFoundException from the dictionary indexer.
            return texts[key];
        }

        public static string GetString(string key, string[] args)
        {
            return string.Format(GetString(key), args);
        }

        /// <summary>
        /// The size that the text takes in the program's font at that size.
        /// </summary>
        public static Size MeasureTextSize(string text, double fontSize)
        {
            FormattedText formatted = new FormattedText(text, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
                new Typeface(SystemFonts.MessageFontFamily.Source), fontSize, Brushes.Black, 1.0);
            return new Size(formatted.Width, formatted.Height);
        }
    }
}
