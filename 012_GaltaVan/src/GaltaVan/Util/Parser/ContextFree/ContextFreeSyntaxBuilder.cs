/*
 * Collects named grammar concepts in a table and turns a root concept into a parser.
 * addPrimitiveConcept and addComplexConcept replace any earlier concept of the same name, and
 * getConcept looks names up, creating keyword concepts on demand for quoted names. The parser from
 * buildParser peeks at the first input token and passes it with the input to the root concept's
 * match.
 */
using System.Collections;

namespace GaltaVan.Util.Parser.ContextFree
{
    public class ContextFreeSyntaxBuilder
    {
        private Hashtable conceptHashtable = new Hashtable();

        public ContextFreeSyntaxBuilder()
        {

        }

        internal Concept getConcept(string conceptName)
        {
            Concept acc = (Concept)conceptHashtable[conceptName];
            // A quoted name longer than two characters, such as 'if', becomes a Keyword for the
            // text between the quotes and is cached under the quoted name; other unknown names
            // return null.
            if (acc == null &&
                conceptName.Length > 2 &&
                conceptName[0] == '\'' &&
                conceptName[conceptName.Length - 1] == '\'')
            {
                string partString = conceptName.Substring(1, conceptName.Length - 2);
                Keyword tmpacc = new Keyword(partString);
                addPrimitiveConcept(conceptName, tmpacc);
                acc = tmpacc;
            }
            return acc;
        }

        public void addPrimitiveConcept(string conceptName, PrimitiveConcept concept)
        {
            conceptHashtable[conceptName] = concept;
        }
        public ComplexConcept addComplexConcept(string conceptName)
        {
            ComplexConcept newConcept = new ComplexConcept(this);
            conceptHashtable[conceptName] = newConcept;
            return newConcept;
        }

        private void verifyTree(Concept concept)
        {
        }

        #region SourceParserFactory Members
        public SourceParser buildParser(Concept root)
        {
            verifyTree(root);
            return new ContextFreeParser(root);
        }
        #endregion

        class ContextFreeParser : SourceParser
        {
            Concept root;
            internal ContextFreeParser(Concept root)
            {
                this.root = root;
            }
            #region SourceParser Members

            public object parse(SourceInput input)
            {
                string firstToken = input.peekToken();
                return root.match(firstToken, input);
            }
            #endregion
        }
    }
}
