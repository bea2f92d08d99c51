using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace EvtaTo.HtmlTextParser.HtmlTextModel
{
    /// <summary>Root element in the html text parsing model</summary>
    public class HtmlTextRootElement : HtmlTextElement
    {
        /// <summary>Elements included in the root element</summary>
        private readonly IList<IHtmlTextElement> elements;

        /// <summary>Gets a list of elements in the root element</summary>
        public IList<IHtmlTextElement> Elements
        {
            // A copy is returned, so adding to or removing from the result does not change the
            // root's own list.
            get { return elements.ToList(); }
        }

        /// <summary>
        /// initializes the root element's list of elements
        ///   as an array and passes the first one as the root node
        /// </summary>
        /// <param name="elements">Elements to include in the root element</param>
        public HtmlTextRootElement(IList<IHtmlTextElement> elements) : base(elements.Count > 0 ? elements[0].StartToken : null)
        {
            // The list is stored by reference, not copied, so changes the caller makes to it later
            // show up in this element's output.
            this.elements = elements;
        }

        /// <summary>Converts the element and all elements it contains to a string for Html text</summary>
        /// <returns>The Html text model as a string</returns>
        public override string GetHtmlText()
        {
            var builder = new StringBuilder();
            foreach (var element in elements)
            {
                builder.Append(element.GetHtmlText());
            }
            return builder.ToString();
        }

        /// <summary>Converts the element and all elements it contains to a string for plain text</summary>
        /// <returns>The plain text model as a string</returns>
        public override string GetPlainText()
        {
            var builder = new StringBuilder();
            foreach (var element in elements)
            {
                // A space is added after every element so that adjacent elements' plain text does
                // not run together.
                builder.Append(element.GetPlainText() + " ");
            }
            // This drops the trailing space after the last element; for example, "a" and "b" give
            // "a b".
            if (builder.Length > 0) { builder.Remove(builder.Length - 1, 1); }
            return builder.ToString();
        }
    }
}
