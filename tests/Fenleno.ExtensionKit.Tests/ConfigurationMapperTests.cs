/*
 * Checks that Mapper.Remap replays, in version order, the change sets of a differences list that
 * lie after the stored version up to the target. The actions tested rename, cast, remove, move and
 * push up keys under a dotted path; for the Rules array the change reaches its element. Malformed
 * differences must throw MapperException, or make TryRemap give false and null.
 * IsConfigurationValid must collect one message per schema violation.
 */
using System;
using System.Collections.Generic;
using Fenleno.ExtensionKit.ConfigurationMapper;
using Fenleno.ExtensionKit.ConfigurationMapper.Exceptions;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Schema;
using Xunit;

namespace Fenleno.ExtensionKit.Tests
{
    // Fenleno.ExtensionKit.ConfigurationMapper: stored configuration migrated between versions (Mapper.Remap) and checked against a schema.
    public class ConfigurationMapperTests
    {
        private const string Config = @"{""Rules"":[{""Name"":""R1"",""Trigger"":""Changed"",""Old"":5}],""Level"":""Info""}";

        // Newest version first, as the application's difference file lists them.
        private const string Differences = @"[
            {""version"":""2.0.0.0"",""changes"":[{""action"":""removeKey"",""path"":""Rules"",""key"":""Trigger""}]},
            {""version"":""1.1.0.0"",""changes"":[{""action"":""castValue"",""path"":""Rules"",""key"":""New"",""toType"":""string""}]},
            {""version"":""1.0.0.0"",""changes"":[{""action"":""changeKey"",""path"":""Rules"",""key"":""Old"",""newKey"":""New""}]}]";

        [Fact]
        public void RemapAppliesTheChangeSetsAfterTheStoredVersionUpToTheTarget()
        {
            // From 0.9 to 1.1 the 1.0 rename runs before the 1.1 cast, which is the reverse of the
            // listing. Old 5 becomes New 5 and then the string "5". The 2.0 removal lies past the
            // target, so Trigger stays.
            var rule = JObject.Parse(Mapper.Remap(Config, Differences, new Version(0, 9, 0, 0), new Version(1, 1, 0, 0)))["Rules"][0];
            Assert.Null(rule["Old"]);
            Assert.Equal(JTokenType.String, rule["New"].Type);
            Assert.Equal("5", (string)rule["New"]);
            Assert.Equal("Changed", (string)rule["Trigger"]);

            // The change set of the version already in place is not applied again.
            rule = JObject.Parse(Mapper.Remap(Config, Differences, new Version(1, 0, 0, 0), new Version(2, 0, 0, 0)))["Rules"][0];
            // From 1.0 to 2.0 only 1.1 and 2.0 apply. The cast finds no New key yet the remap
            // succeeds, Old keeps 5, and Trigger is removed.
            Assert.Equal(5, (int)rule["Old"]);
            Assert.Null(rule["Trigger"]);
        }

        [Fact]
        public void MovingTheLastKeyOutOfANestedObjectDropsThatObject()
        {
            const string config = @"{""Mail"":{""Old"":{""Server"":""smtp.example""},""Port"":25}}";
            // Moving Server from Mail.Old up to Mail leaves Old empty, and the remap drops the
            // empty object instead of keeping {}.
            const string differences = @"[{""version"":""1.0.0.0"",""changes"":[{""action"":""moveKey"",""path"":""Mail.Old"",""key"":""Server"",""newPath"":""Mail""}]}]";

            var mail = JObject.Parse(Mapper.Remap(config, differences, new Version(0, 9, 0, 0), new Version(1, 0, 0, 0)))["Mail"];
            Assert.Equal("smtp.example", (string)mail["Server"]);
            Assert.Equal(25, (int)mail["Port"]);
            Assert.Null(mail["Old"]);
        }

        [Fact]
        public void PushingUpAKeyFromATopLevelObjectMovesItToTheRoot()
        {
            const string config = @"{""Mail"":{""Server"":""smtp.example"",""Port"":25}}";
            // Mail sits at the root, so pushing Server up one level puts it at the root beside
            // Mail, and Port stays inside Mail.
            const string differences = @"[{""version"":""1.0.0.0"",""changes"":[{""action"":""pushUp"",""path"":""Mail"",""key"":""Server""}]}]";

            var json = JObject.Parse(Mapper.Remap(config, differences, new Version(0, 9, 0, 0), new Version(1, 0, 0, 0)));
            Assert.Equal("smtp.example", (string)json["Server"]);
            Assert.Null(json["Mail"]["Server"]);
            Assert.Equal(25, (int)json["Mail"]["Port"]);
        }

        [Fact]
        public void FloatCastReadsADotDecimalOnAServerWithACommaCulture()
        {
            const string differences = @"[{""version"":""1.0.0.0"",""changes"":[{""action"":""castValue"",""path"":""Rules"",""key"":""Rate"",""toType"":""float""}]}]";
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            // de-DE uses a comma as the decimal separator. The float cast must still read the dot
            // in "1.5" as a decimal point, and the finally block restores the thread's culture.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                var rule = JObject.Parse(Mapper.Remap(@"{""Rules"":[{""Name"":""R1"",""Rate"":""1.5""}]}", differences, new Version(0, 9, 0, 0), new Version(1, 0, 0, 0)))["Rules"][0];
                Assert.Equal(1.5m, (decimal)rule["Rate"]);
            }
            finally { System.Threading.Thread.CurrentThread.CurrentCulture = culture; }
        }

        [Fact]
        public void BadDifferencesFailTheRemap()
        {
            // Truncated JSON throws, and so does an entry with version 1.0 and an empty change
            // list; both calls use the overload that takes no versions.
            Assert.Throws<MapperException>(() => Mapper.Remap(Config, "[{\"version\":"));
            Assert.Throws<MapperException>(() => Mapper.Remap(Config, "[{\"version\":\"1.0\",\"changes\":[]}]"));
            // An unknown action makes TryRemap return false with a null result instead of
            // throwing.
            Assert.False(Mapper.TryRemap(Config, "[{\"version\":\"1.0\",\"changes\":[{\"action\":\"nope\",\"path\":\"Rules\",\"key\":\"x\"}]}]", out var mapped));
            Assert.Null(mapped);
        }

        [Fact]
        public void SchemaValidationReportsInvalidValues()
        {
            var schema = JSchema.Parse(@"{""type"":""object"",""properties"":{
                ""Level"":{""type"":""string"",""enum"":[""Info"",""Warn""]},
                ""Rules"":{""type"":""array"",""items"":{""type"":""object"",""required"":[""Name""],""properties"":{""Name"":{""type"":""string""}}}}}}");

            // The sample configuration passes with an empty message list. The bad one breaks two
            // rules, Loud outside the enum and a rule without Name, and gives one message for
            // each.
            Assert.True(Mapper.IsConfigurationValid(schema, Config, out IList<string> none));
            Assert.Empty(none);
            Assert.False(Mapper.IsConfigurationValid(schema, @"{""Level"":""Loud"",""Rules"":[{""Old"":1}]}", out IList<string> messages));
            Assert.Equal(2, messages.Count);
        }
    }
}
