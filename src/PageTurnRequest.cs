namespace PictureSetViewLite
{
    /// <summary>
    /// ページ切り替えの要求種別
    /// </summary>
    public enum PageTurnRequest
    {
        /// <summary>現在のページ</summary>
        CURRENT = 0,
        /// <summary>次のページ</summary>
        NEXT,
        /// <summary>前のページ</summary>
        PREV,
        /// <summary>1枚だけ次へ</summary>
        NEXT_ONE,
        /// <summary>1枚だけ前へ</summary>
        PREV_ONE
    };
}
