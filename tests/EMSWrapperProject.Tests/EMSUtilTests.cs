/*
 * Checks EMSUtil.CheckForError on status strings: three success names pass, a "code,description"
 * string throws EMSException split at the comma, a string without a comma throws with code 999 and
 * the whole text as description, and null throws a plain Exception with a fixed message.
 */
using System;
using Xunit;

namespace EMSWrapperProject.Tests
{
    public class EMSUtilTests
    {
        [Fact]
        public void CheckForErrorPassesSuccessStatusesAndThrowsForOthers()
        {
            EMSUtil.CheckForError("OK");
            EMSUtil.CheckForError("Created");
            EMSUtil.CheckForError("NoContent");

            EMSException withCode = Assert.Throws<EMSException>(() => EMSUtil.CheckForError("401,Unauthorized"));
            Assert.Equal("401", withCode.errorCode);
            Assert.Equal("Unauthorized", withCode.errorDesc);

            EMSException noComma = Assert.Throws<EMSException>(() => EMSUtil.CheckForError("NotFound"));
            Assert.Equal("999", noComma.errorCode);
            Assert.Equal("NotFound", noComma.errorDesc);

            Exception internalError = Assert.Throws<Exception>(() => EMSUtil.CheckForError((String)null));
            Assert.Equal("Internal error, please contact your administrator.", internalError.Message);
        }
    }
}
