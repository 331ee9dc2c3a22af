/*
 * A Language with no loaded catalog returns the lookup text unchanged as its translation.
 */
using Org.Melrotor.MisaTo.NortaRio;
using Xunit;

namespace Security.Tests.NortaRio
{
    public class LanguageTests
    {
        [Fact]
        public void WithNoCatalogTheGivenTextIsShown()
        {
            Language lang = new Language();
            Assert.Equal("Select a certificate to sign", lang.getString("Select a certificate to sign"));
        }
    }
}
