namespace BRANENO.App.Vp6Desktop
{
    /// <summary>
    /// Columns of Vp6DesktopSetting.SlotRequest: the material index, then the five slider values
    /// that ExeVp passes on as the request.
    /// </summary>
    public static class VpRequest
    {
        public enum Index
        {
            Material = 0,
            White = 1,
            Cyan = 2,
            Magenta = 3,
            Yellow = 4,
            Black = 5,
        }
    }
}
