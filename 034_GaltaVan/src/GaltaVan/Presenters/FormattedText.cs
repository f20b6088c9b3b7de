
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace GaltaVan.Presenters
{
	/// <summary>
	/// Text in one of the TextFormat formats, with a document model (paragraphs of runs, spans,
	/// hyperlinks, images and line breaks) built from plain text or simple Html (b, i, br, a href).
	/// Rtf text keeps no Blocks.
	/// </summary>
	public class FormattedText
	{
		public static readonly FormattedText Empty = new FormattedText( string.Empty, TextFormat.Plain );

		private static readonly Regex tagRegex = new Regex( @"<(/?)([A-Za-z]+)([^>]*)>", RegexOptions.Compiled );
		private static readonly Regex attributeRegex = new Regex( @"(\w+)\s*=\s*(?:""([^""]*)""|'([^']*)'|([^\s>]+))", RegexOptions.Compiled );

		public FormattedText( string text, TextFormat textFormat )
		{
			this.Text = text ?? string.Empty;
			this.TextFormat = textFormat;
			switch( textFormat )
			{
				case TextFormat.Plain:
					this.Blocks = CreatePlainBlocks( this.Text );
					break;
				case TextFormat.Html:
				case TextFormat.DxHtml:
					this.Blocks = CreateHtmlBlocks( this.Text, textFormat == TextFormat.DxHtml );
					break;
			}
		}

		/// <summary>
		/// Text built by a FormattedTextBuilder: its document model as built, with the plain text
		/// of its runs as Text.
		/// </summary>
		internal FormattedText( IList<Block> blocks, string plainText )
		{
			this.Text = plainText ?? string.Empty;
			this.TextFormat = TextFormat.Plain;
			this.Blocks = blocks;
		}

		public string Text { get; private set; }

		public TextFormat TextFormat { get; private set; }

		public IList<Block> Blocks { get; private set; }

		public bool IsEmpty
		{
			get { return this.Text.Length == 0; }
		}

		public static FormattedText FromPlain( string text )
		{
			return new FormattedText( text, TextFormat.Plain );
		}

		public static implicit operator FormattedText( string text )
		{
			return FromPlain( text );
		}

		public static FormattedText FromHtml( string html )
		{
			return new FormattedText( html, TextFormat.Html );
		}

		public static FormattedText FromDxHtml( string dxHtml )
		{
			return new FormattedText( dxHtml, TextFormat.DxHtml );
		}

		/// <summary>
		/// Escapes &amp;, &lt; and &gt;, and also '"' when encodeQuotes is true.
		/// </summary>
		public static string HtmlEncode( string text, bool encodeQuotes )
		{
			if( text == null )
				return string.Empty;
			string encoded = text.Replace( "&", "&amp;" ).Replace( "<", "&lt;" ).Replace( ">", "&gt;" );
			return encodeQuotes ? encoded.Replace( "\"", "&quot;" ) : encoded;
		}

		/// <summary>
		/// In DxHtml a '&lt;' is escaped by doubling it; '"' is doubled when encodeQuotes is true.
		/// </summary>
		public static string DxHtmlEncode( string text, bool encodeQuotes )
		{
			if( text == null )
				return string.Empty;
			string encoded = text.Replace( "<", "<<" );
			return encodeQuotes ? encoded.Replace( "\"", "\"\"" ) : encoded;
		}

		public override string ToString()
		{
			return this.Text;
		}

		private static IList<Block> CreatePlainBlocks( string text )
		{
			Paragraph paragraph = new Paragraph();
			AddText( paragraph.Inlines, text );
			return new List<Block> { paragraph };
		}

		/// <summary>
		/// Adds runs for the text, with a LineBreak at each CRLF, CR or LF.
		/// </summary>
		private static void AddText( IList<Inline> inlines, string text )
		{
			string[] lines = text.Replace( "\r\n", "\n" ).Replace( '\r', '\n' ).Split( '\n' );
			for( int i = 0; i < lines.Length; i++ )
			{
				if( i > 0 )
					inlines.Add( new LineBreak() );
				if( lines[i].Length > 0 )
					inlines.Add( new Run( lines[i] ) );
			}
		}

		/// <summary>
		/// b/strong give bold spans, i/em italic spans, br a line break, a href (DxHtml: href=...)
		/// a hyperlink whose LinkData is the link and Tooltip the title. Other tags are dropped
		/// and their text kept. A closing tag closes the innermost open element of its name.
		/// </summary>
		private static IList<Block> CreateHtmlBlocks( string html, bool dxHtml )
		{
			Paragraph paragraph = new Paragraph();
			Stack<KeyValuePair<string, IList<Inline>>> open = new Stack<KeyValuePair<string, IList<Inline>>>();
			IList<Inline> current = paragraph.Inlines;
			if( dxHtml )
				html = html.Replace( "<<", "&lt;" );
			int pos = 0;
			foreach( Match match in tagRegex.Matches( html ) )
			{
				AddHtmlText( current, html.Substring( pos, match.Index - pos ), dxHtml );
				pos = match.Index + match.Length;
				string name = match.Groups[2].Value.ToLowerInvariant();
				name = name == "strong" ? "b" : name == "em" ? "i" : name;
				if( match.Groups[1].Value.Length > 0 )
				{
					bool isOpen = false;
					foreach( KeyValuePair<string, IList<Inline>> entry in open )
						isOpen |= entry.Key == name;
					if( isOpen )
					{
						string key;
						do
							key = open.Pop().Key;
						while( key != name );
						current = open.Count > 0 ? open.Peek().Value : paragraph.Inlines;
					}
					continue;
				}
				Span span = null;
				switch( name )
				{
					case "br":
						current.Add( new LineBreak() );
						break;
					case "b":
						span = new Span { FontWeight = FontWeight.Bold };
						break;
					case "i":
						span = new Span { FontStyle = FontStyle.Italic };
						break;
					case "a":
					case "href":
						Hyperlink link = new Hyperlink();
						string attributes = match.Groups[3].Value;
						if( name == "href" && attributes.StartsWith( "=" ) )
							attributes = "href" + attributes;
						foreach( Match attribute in attributeRegex.Matches( attributes ) )
						{
							string value = WebUtility.HtmlDecode( attribute.Groups[2].Success ? attribute.Groups[2].Value
								: attribute.Groups[3].Success ? attribute.Groups[3].Value : attribute.Groups[4].Value );
							string attributeName = attribute.Groups[1].Value.ToLowerInvariant();
							if( attributeName == "href" )
								link.LinkData = value;
							else if( attributeName == "title" )
								link.Tooltip = value;
						}
						span = link;
						break;
				}
				if( span != null )
					current.Add( span );
				if( span != null && !match.Groups[3].Value.TrimEnd().EndsWith( "/" ) )
				{
					open.Push( new KeyValuePair<string, IList<Inline>>( name, span.Inlines ) );
					current = span.Inlines;
				}
			}
			AddHtmlText( current, html.Substring( pos ), dxHtml );
			return new List<Block> { paragraph };
		}

		/// <summary>
		/// Html text: white space collapses and entities are decoded. DxHtml text keeps its line breaks.
		/// </summary>
		private static void AddHtmlText( IList<Inline> inlines, string text, bool dxHtml )
		{
			if( text.Length == 0 )
				return;
			if( dxHtml )
				AddText( inlines, WebUtility.HtmlDecode( text ) );
			else
				inlines.Add( new Run( WebUtility.HtmlDecode( Regex.Replace( text, @"\s+", " " ) ) ) );
		}

		public enum FontStyle
		{
			Normal,
			Italic
		}

		public enum FontWeight
		{
			Normal,
			Bold
		}

		public class Block
		{
			private readonly List<Inline> inlines = new List<Inline>();

			public IList<Inline> Inlines
			{
				get { return this.inlines; }
			}
		}

		public class Paragraph : Block
		{
			public string StyleName { get; set; }
		}

		/// <summary>
		/// A null FontStyle or FontWeight is inherited from the parent element.
		/// </summary>
		public abstract class Element
		{
			public FontStyle? FontStyle { get; set; }

			public FontWeight? FontWeight { get; set; }
		}

		public abstract class Inline : Element
		{
		}

		public class Run : Inline
		{
			public Run( string text )
			{
				this.Text = text;
			}

			public string Text { get; set; }
		}

		public class Span : Inline
		{
			private readonly List<Inline> inlines = new List<Inline>();

			public IList<Inline> Inlines
			{
				get { return this.inlines; }
			}
		}

		public class Hyperlink : Span
		{
			public string Tooltip { get; set; }

			public object LinkData { get; set; }
		}

		public class Image : Inline
		{
			public string Name { get; set; }

			public string Description { get; set; }
		}

		public class LineBreak : Inline
		{
		}
	}
}
