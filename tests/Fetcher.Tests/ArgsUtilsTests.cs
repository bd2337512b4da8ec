/*
 * Fixes how ArgsUtils parses the command line: a switch followed by another switch has no value;
 * names are matched after stripping dashes, slashes and quotes and ignoring case; a repeated
 * switch keeps every value but answers with the first; and a typed lookup falls back to the type's
 * default when the value is missing or does not convert.
 */
using System;
using Xunit;

namespace SelvoTec.Tests
{
    /// <summary>
    /// The rules by which ArgsUtils turns the command line into switches.
    /// </summary>
    public class ArgsUtilsTests
    {
        [Fact]
        public void SwitchFollowedBySwitchIsAFlag()
        {
            // Because "-5" starts with a dash it becomes a switch named "5", not the value of
            // limit.
            var arguments = ArgsUtils.GetArguments("-limit", "-5");
            Assert.True(arguments.HasArgument("limit"));
            Assert.True(arguments.HasArgument("5"));
            Assert.Null(arguments.GetArgument("limit"));
        }

        [Fact]
        public void NamesLoseEveryDashSlashAndQuoteAndMatchInAnyCase()
        {
            // "/Auto-Post" is matched as AUTOPOST, and the quotes around both Client and Acme are
            // removed.
            var arguments = ArgsUtils.GetArguments("/Auto-Post", "--\"Client\"", "\"Acme\"");
            Assert.True(arguments.HasArgument("AUTOPOST"));
            Assert.Equal("Acme", arguments.GetArgument("client"));
        }

        [Fact]
        public void FirstOfARepeatedSwitchWins()
        {
            var arguments = ArgsUtils.GetArguments("/client", "Acme", "/client", "Other");
            Assert.Equal("Acme", arguments.GetArgument("client"));
            // GetArguments returns every value in command-line order.
            Assert.Equal(new[] { "Acme", "Other" }, arguments.GetArguments("client"));
        }

        [Fact]
        public void TypedArgumentFallsBackToDefault()
        {
            // "/flag" is followed straight away by "/count", so it has no value, and "many" is not
            // an int; both give the type's default.
            var arguments = ArgsUtils.GetArguments("/days", "7", "/flag", "/count", "many", "/verbose", "true", "/id", "6f9619ff-8b86-d011-b42d-00c04fc964ff");
            Assert.Equal(7, arguments.GetArgument<int>("days"));
            Assert.Equal(0, arguments.GetArgument<int>("absent"));
            Assert.False(arguments.GetArgument<bool>("flag"));
            Assert.Equal(0, arguments.GetArgument<int>("count"));
            // Nullable types are converted too, not only their plain forms.
            Assert.Equal(true, arguments.GetArgument<bool?>("verbose"));
            Assert.Equal(new Guid("6f9619ff-8b86-d011-b42d-00c04fc964ff"), arguments.GetArgument<Guid?>("id"));
        }
    }
}
