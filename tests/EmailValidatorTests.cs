/*
 * Checks EmailValidator.IsValidAddress: one address padded with spaces must be accepted, and a
 * null, an address at a bare "localhost" host and one with a space in its local part must be
 * rejected.
 */
using TunaDesktop;
using Xunit;

namespace Tests
{
    public class EmailValidatorTests
    {
        [Fact]
        public void AcceptsAnAddress()
        {
            Assert.True(EmailValidator.IsValidAddress(" first.last+radio@mail.example.org "));
        }

        [Theory]
        [InlineData(null)]
        [InlineData("friend@localhost")]
        [InlineData("my friend@example.com")]
        public void RejectsNonAddresses(string address)
        {
            Assert.False(EmailValidator.IsValidAddress(address));
        }
    }
}
