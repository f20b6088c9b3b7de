using System.Drawing;
using System.Threading.Tasks;
using GaltaVan.UI.RichTexts;
using Xunit;

namespace GaltaVan.Tests.UI
{
	// The clipboard copy of the types label: an RTF fragment is parsed into rich text data and
	// written back as a complete document.
	public class RtfRoundTripTests
	{
		static string RoundTrip(string rtf)
		{
			var parser = new RtfParser();
			// The default font must be set before parsing; text outside any font entry uses it.
			parser.DefaultFont = new Font(FontFamily.GenericSansSerif, 10f);
			parser.SetRtfString(rtf);
			return new RtfWriter(parser.GetDocumentText()).GenerateRTFString();
		}

		[Fact]
		public void CharacterFormatsSurviveParsingAndWriting()
		{
			string output = RoundTrip(@"{\rtf1 plain {\b bold} {\ul under}\par}");

			Assert.StartsWith(@"{\rtf1", output);
			Assert.Contains("plain", output);
			// The control word must be followed by a space or another control word, then the text
			// within the same group.
			Assert.Matches(@"\\b[\\ ][^{}]*bold", output);
			Assert.Matches(@"\\ul[\\ ][^{}]*under", output);
		}

		[Fact]
		public void AParagraphFormatIsEndedBeforeTheParagraphText()
		{
			string output = RoundTrip(@"{\rtf1 one\par\qc two\par}");

			Assert.Matches(@"\\qc[\\ ][^{}]*two", output);
		}

		[Fact]
		public void AFontEntryWithoutASemicolonAndAnEmptyStringAreParsed()
		{
			string output = null;
			// This runs on a task with a 10-second wait, so a parse that never ends fails the test
			// instead of hanging it. The font entry has no closing semicolon.
			var parse = Task.Run(() => output = RoundTrip(@"{\rtf1{\fonttbl{\f0 Arial}}\f0 text\par}"));

			Assert.True(parse.Wait(10000), "parsing did not end");
			Assert.Contains("text", output);
			// Empty input still comes back as a complete document.
			Assert.StartsWith(@"{\rtf1", RoundTrip(""));
		}

		[Fact]
		public void ACharacterAboveFFIsWrittenAsAUnicodeEscape()
		{
			string output = RoundTrip("{\\rtf1 \u03A9\\par}");

			Assert.Contains(@"\u937?", output);
			Assert.DoesNotContain(@"\'3a9", output);
		}
	}
}
