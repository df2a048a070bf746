/*
 * The maker's core library: JSON, cache, scheduling, events, encryption (jobs S1 to S5).
 */
using AlreNor.Libs.JSON;
using Xunit;

namespace Game.Tests
{
    public class CoreTests : EngineTest
    {
        [Fact]
        public void JsonParsesAndWritesBack()
        {
            JSONNode node = JSON.Parse("{\"a\":[1,2.5,\"x\\n\"],\"b\":{\"c\":true}}");
            Assert.Equal(2.5f, node["a"][1].AsFloat);
            Assert.True(node["missing"] == null);
            Assert.Equal(node.ToString(), JSON.Parse(node.ToString()).ToString());
        }
    }
}
