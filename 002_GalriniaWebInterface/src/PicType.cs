namespace Galrinia.WebInterface
{
    // 海报类型： 海报：poster, 剧照：still, 全部： mediaall 
    public enum PicType
    {
        // ReSharper disable once InconsistentNaming
        poster,
        // ReSharper disable once InconsistentNaming
        still,
        // ReSharper disable once InconsistentNaming
        mediaall,
    }
}
