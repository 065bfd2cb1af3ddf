/*
 * Checks the export's privacy validator on a one-item network document; each value either passes
 * or makes it throw ExternalApiPrivacyException.
 */
using System.Text.Json;
using PelreNix.Assessment.ExternalApi;
using Xunit;

namespace PelreNix.Tests.Part005;

public class ExternalApiExportTests
{
    /// <summary>
    /// The triple-dollar raw string keeps the JSON braces literal, while {{{value}}} inserts the
    /// value into the DNS server item.
    /// </summary>
    private static void Validate(string value) =>
        ExternalApiPrivacyValidator.ValidateJson(JsonDocument.Parse(
            $$$"""{"network":{"items":[{"code":"live.network.dns_server","value":"{{{value}}}"}]}}"""));

    [Fact]
    public void PrivacyCheck_PassesAFourGroupVersion_ButNotALonePrivateAddress()
    {
        Validate("1.2.3.4");
        Assert.Throws<ExternalApiPrivacyException>(() => Validate("192.168.1.1"));
        Assert.Throws<ExternalApiPrivacyException>(() => Validate("DNS 1.2.3.4"));
    }
}
