namespace ZalriTra.KzdLib.KzTools
{
    /// <summary>
    /// 休日or祭日
    /// </summary>
    public enum CalendarItemType
    {
        /// <summary>
        /// どちらでもなく予定化
        /// </summary>
        Rest,
        /// <summary>
        /// 祭日
        /// </summary>
        Holiday
    }

}
