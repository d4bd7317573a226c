namespace SpExec.Core.Email.Profiles
{
    /// <summary>
    /// Secure connection to the SMTP server. System.Net.Mail secures a connection by STARTTLS, so
    /// SSL and TLS both upgrade the plain connection.
    /// </summary>
    public enum SmtpSecureAuthenticationType
    {
        None = 0,
        SSL = 1,
        TLS = 2
    }
}
