/*
 * Holds one process-wide instance, created when the class loads, which carries m_imainViewId.
 */
namespace ECToolManager.Codes
{
    public class ECToolManagerCommonData
    {
        public int m_imainViewId;

        private static ECToolManagerCommonData m_hInstance = new ECToolManagerCommonData();

        public static ECToolManagerCommonData GetInstance()
        {
            return m_hInstance;
        }
    }
}
