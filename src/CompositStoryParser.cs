/*
 * Chains story parsers: GetStories walks them in order and lazily yields each one's stories,
 * asking the next parser only after the previous one is exhausted; a null list yields nothing.
 */
using Facebook;
using System.Collections.Generic;

namespace FeedBack
{
    public class CompositStoryParser : IStoryParser
    {
        private IEnumerable<IStoryParser> parsers;
        public CompositStoryParser(IEnumerable<IStoryParser> parsers)
        {
            if (parsers == null)
                this.parsers = new List<IStoryParser>();
            else
                this.parsers = parsers;
        }
        public IEnumerable<JsonObject> GetStories()
        {
            foreach (var parser in parsers)
            {
                foreach (var x in parser.GetStories())
                {
                    yield return x;
                }
            }
        }
    }
}
