namespace PictureSetViewLite
{
    /// <summary>
    /// ページの種類
    /// </summary>
    public enum PageType
    {
        /// <summary>非対象</summary>
        NONE,
        /// <summary>１枚で１ページ</summary>
        ONE,
        /// <summary>２枚で１ページ</summary>
        TWO,
        /// <summary>見開きの始まり部分</summary>
        START,
        /// <summary>見開きの終わり部分</summary>
        END,
    }
}
