using Microsoft.Phone.Controls;

namespace Galrinia
{
    /// <summary>
    /// 应用程序根目录 Frame: 工具包的页面切换动画只在 TransitionFrame 中播放
    /// </summary>
    public class GalriniaPhoneApplicationFrame : TransitionFrame
    {
    }
}
