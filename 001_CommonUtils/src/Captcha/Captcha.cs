/*
 * Builds a random string of CharNumber characters from RandomChars.All using a cryptographic
 * generator, draws it onto a gradient bitmap crossed by four random lines, and returns the picture
 * as a WPF BitmapImage. GenerateImage is the single entry point: it calls SetText first, so Text
 * holds the new string before it is measured and drawn. The constructor's defaults are a 120x60
 * image, seven characters, a DarkGray-to-DarkBlue background and bold 14-point Tahoma. If drawing
 * fails, GenerateImage returns null, but Text still holds the string chosen for that call.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Media.Imaging;

namespace CommonUtils.Captcha
{
    /// <summary>
    /// 基于C#的验证码(Captcha)生成类, 这个类，可以轻松实现Captcha生成, 在程序中，只需要创建一个Captcha类的实例，然后设置实例属性，接着调用GenerateImage方法，即可获得一个包含Captcha验证码的BitmapImage对象
    /// </summary>
    public class Captcha
    {
        public Captcha()
        {
            Height = 60;
            Width = 120;
            CharNumber = 7;
            BackgroundColorBegin = Color.DarkGray;
            BackgroundColorEnd = Color.DarkBlue;
		    Font = new Font("Tahoma", 14, FontStyle.Bold);
        }

        private int _width;

        /// <summary>
        /// 图片宽度
        /// </summary>
        public int Width
        {
            get { return _width; }
            set { _width = value; }
        }

        private int _height;

        /// <summary>
        /// 图片高度
        /// </summary>
        public int Height
        {
            get { return _height; }
            set { _height = value; }
        }

        private int _charNumber;

        /// <summary>
        /// 验证码字符数
        /// </summary>
        public int CharNumber
        {
            get { return _charNumber; }
            set { _charNumber = value; }
        }

        private Color _backgroundColorBegin;

        /// <summary>
        /// 背景色彩区域开始颜色
        /// </summary>
        public Color BackgroundColorBegin
        {
            get { return _backgroundColorBegin; }
            set { _backgroundColorBegin = value; }
        }

        private Color _backgroundColorEnd;

        /// <summary>
        /// 背景色彩区域结束颜色
        /// </summary>
        public Color BackgroundColorEnd
        {
            get { return _backgroundColorEnd; }
            set { _backgroundColorEnd = value; }
        }

        private System.Drawing.Font _font;

        /// <summary>
        /// 验证码字体
        /// </summary>
        public Font Font
        {
            get { return _font; }
            set { _font = value; }
        }

        /// <summary>
        /// Read-only to callers; only the private SetText overloads change it, so a new value
        /// appears only when GenerateImage runs.
        /// </summary>
        private string _text;

        /// <summary>
        /// 验证码字符串
        /// </summary>
        public string Text
        {
            get { return _text; }
        }

        /// <summary>
        /// 设置验证码字符串
        /// </summary>
        /// <param name="text"></param>
        private void SetText(string text)
        {
            _text = text;
        }

        /// <summary>
        /// 产生Captcha字符串
        /// </summary>
        private void SetText()
        {
            // StringBuilder是System.Text命名空间下的一个内存机制， StringBuilder好比一个char[]数组
            using (RandomNumberGenerator randChars = new RNGCryptoServiceProvider())
            {
                StringBuilder sb = new StringBuilder(CharNumber);
                // Each character gets its own independent index draw; a CharNumber of zero gives
                // an empty string.
                for (int i = 0; i < CharNumber; i++)
                {
                    sb.Append(
                        RandomChars.All[NextIndex(randChars, RandomChars.All.Length)]);
                }
                SetText(sb.ToString());
            }
        }

        /// <summary>
        /// 产生 0 到 maxExclusive（不含）之间的随机索引
        /// </summary>
        private static int NextIndex(RandomNumberGenerator rng, int maxExclusive)
        {
            // Returns 0 without reading random bytes, and keeps a zero range out of the modulo
            // below.
            if (maxExclusive <= 1)
            {
                return 0;
            }
            byte[] buffer = new byte[4];
            uint range = (uint)maxExclusive;
            // Rejection sampling keeps every index equally likely: for a range of 10,
            // uint.MaxValue % 10 is 5, so limit is 4294967290, and the values 0 to 4294967289
            // cover each remainder exactly 429496729 times; larger draws are discarded and
            // redrawn.
            uint limit = uint.MaxValue - (uint.MaxValue % range);
            uint value;
            do
            {
                rng.GetBytes(buffer);
                value = BitConverter.ToUInt32(buffer, 0);
            } while (value >= limit);
            return (int)(value % range);
        }

        /// <summary>
        /// 创建Bitmap图片
        /// </summary>
        /// <returns></returns>
        public BitmapImage GenerateImage()
        {
            SetText();
            BitmapImage bi = null;
            using (Bitmap img = new Bitmap(Width, Height, PixelFormat.Format24bppRgb))
            {
                using (Graphics gh = Graphics.FromImage(img))
                {
                    // 将img对象呈现到gh上

                    try
                    {
                        // 画图片的背景
                        Rectangle rect = new Rectangle(0, 0, Width, Height);
                        using (System.Drawing.Drawing2D.LinearGradientBrush background = new System.Drawing.Drawing2D.LinearGradientBrush(rect,
                            BackgroundColorBegin, BackgroundColorEnd,
                            System.Drawing.Drawing2D.LinearGradientMode.Vertical))
                        {
                            gh.FillRectangle(background, rect);
                        }

                        // Measures the string that SetText just produced; the size decides where
                        // the text can be placed.
                        SizeF fontSize = gh.MeasureString(Text, Font);
                        Random rand = new Random();
                        using (System.Drawing.Drawing2D.LinearGradientBrush textBrush =
                            new System.Drawing.Drawing2D.LinearGradientBrush(
                                new Rectangle(0, -10, (int)(fontSize.Width), (int)(fontSize.Height * 1.2)),
                                Color.DarkGray, Color.White,
                                System.Drawing.Drawing2D.LinearGradientMode.Vertical))
                        {
                            // The text's top-left corner is placed at random so that the whole
                            // text stays inside the image: with Width 120 and a measured width of
                            // 100, x comes from rand.Next(0, 19), so 0 to 18. If the text is wider
                            // or taller than the image, the upper bound falls below zero and
                            // rand.Next throws, which the catch turns into a null result.
                            gh.DrawString(Text, Font, textBrush,
                                rand.Next(0, (int)(Width - fontSize.Width - 1)),
                                rand.Next(0, (int)(Height - fontSize.Height - 1)));
                        }
                        // 生成底纹线条

                        gh.DrawLine(Pens.Blue, rand.Next(0, Width / 4), 0, rand.Next(Width / 4 * 3, Width), Height);
                        // Each line runs from edge to edge, with its ends picked from opposite
                        // bands, so it always crosses the image diagonally over the text. For
                        // example, green goes from the bottom quarter of the left edge to the top
                        // quarter of the right edge.
                        gh.DrawLine(Pens.Green, 0, rand.Next(Height / 4 * 3, Height), Width, rand.Next(0, Height / 4));
                        gh.DrawLine(Pens.Yellow, 0, rand.Next(0, Height / 2), Width, rand.Next(Height / 2, Height));
                        gh.DrawLine(Pens.Red, rand.Next(0, Width / 2), Height, rand.Next(Width / 2, Width), 0);

                        MemoryStream ms = new MemoryStream();
                        // The bitmap is encoded as PNG so that WPF can decode it from a stream.
                        img.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                        // 实例化BitMapImage控件
                        bi = new BitmapImage();

                        //设置BitMapImage的来源
                        bi.BeginInit();
                        // A fresh stream over the copied bytes starts at position 0, unlike ms,
                        // which sits at its end after Save. It also lives on after the Bitmap and
                        // Graphics are disposed.
                        bi.StreamSource = new MemoryStream(ms.ToArray());
                        bi.EndInit();
                    }
                    catch
                    {
                        // Any failure in drawing or encoding gives null, so callers must check the
                        // result.
                        bi = null;
                    }
                }
            }
            return bi;
        }
    }
}
