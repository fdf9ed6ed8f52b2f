/*
 * Checks how ClientWebException reads the status from a WebException message: "(404) Not Found."
 * gives 404 and "Not Found.", while a message without a parenthesised code leaves ErrorNumber 0
 * and ErrorText null.
 */
using System.Net;
using WebClientExtensions;
using Xunit;

namespace WmTests
{
    public class ClientWebExceptionTests
    {
        [Fact]
        public void MessageWithCodeGivesNumberAndText()
        {
            var ex = new ClientWebException(new WebException("The remote server returned an error: (404) Not Found."), "GET");
            Assert.Equal(404, ex.ErrorNumber);
            Assert.Equal("Not Found.", ex.ErrorText);
        }

        [Fact]
        public void MessageWithoutCodeLeavesDefaults()
        {
            var ex = new ClientWebException(new WebException("Unable to connect to the remote server"), "GET");
            Assert.Equal(0, ex.ErrorNumber);
            Assert.Null(ex.ErrorText);
        }
    }
}
