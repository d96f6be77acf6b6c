namespace CommonUtils.Captcha
{
    /// <summary>
    /// Characters a captcha text is drawn from; look-alikes such as 0/O and 1/I are left out.
    /// </summary>
    public static class RandomChars
    {
        public const string All = "ABCDEFGHJKLMNPQRSTUVWXYZabcdefghjkmnpqrstuvwxyz23456789";
    }
}
