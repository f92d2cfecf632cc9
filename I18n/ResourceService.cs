/*
 * Chooses the display culture: the configured Locale when it names a known culture, otherwise the
 * OS UI culture, since an unknown name throws and is swallowed. The culture is applied to resource
 * lookup and to the calling thread's formatting and UI cultures. MainWindow's constructor reads
 * TextResources.Culture, so this must run first.
 */
using System.Globalization;
using System.Threading;

namespace DORDARIO.DzIMAGE.DzImageViewer.I18n
{
    /// <summary>
    /// 表示言語の設定
    /// </summary>
    public class ResourceService
    {
        public static ResourceService Current { get; } = new ResourceService();

        /// <summary>
        /// Locale.config の言語、無い(読めない)ときは OS の UI 言語を TextResources と UI スレッドに設定する
        /// </summary>
        public void InitializeLanguage()
        {
            CultureInfo culture = CultureInfo.CurrentUICulture;
            try {
                string locale = AppSettings.Default.Locale;
                if (!string.IsNullOrEmpty(locale)) culture = CultureInfo.GetCultureInfo(locale);
            } catch { }
            TextResources.Culture = culture;
            Thread.CurrentThread.CurrentCulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;
        }
    }
}
