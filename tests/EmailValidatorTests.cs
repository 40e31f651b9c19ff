using TunaDesktop;
using Xunit;

namespace Tests
{
    public class EmailValidatorTests
    {
        [Theory]
        [InlineData("friend@mail.example.com")]
        [InlineData("first.last+radio@example.org")]
        public void AcceptsAddresses(string address)
        {
            Assert.True(EmailValidator.IsValidAddress(address));
        }

        [Theory]
        [InlineData("")]
        [InlineData("friend")]
        [InlineData("friend@localhost")]
        [InlineData("friend@@example.com")]
        [InlineData("my friend@example.com")]
        [InlineData("friend@example..com")]
        public void RejectsNonAddresses(string address)
        {
            Assert.False(EmailValidator.IsValidAddress(address));
        }
    }
}
