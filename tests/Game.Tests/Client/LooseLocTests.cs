using System;
using System.Collections.Generic;
using System.Reflection;
using Game.Tests.Foundation;
using I2.Loc;
using UnityEngine;
using Xunit;

namespace Game.Tests.Client
{
    /// <summary>
    /// Loc: a key's translation from the localization source, with positional parameters applied.
    /// </summary>
    [Collection("Engine")]
    public sealed class LooseLocTests : IDisposable
    {
        private readonly EngineState _engine = new EngineState();

        public LooseLocTests()
        {
            ForgetLoadedSource();
        }

        public void Dispose()
        {
            // The next user loads the shipped source again.
            ForgetLoadedSource();
            _engine.Dispose();
        }

        /// <summary>
        /// The localization manager keeps the source it loaded for the whole process.
        /// </summary>
        private static void ForgetLoadedSource()
        {
            typeof(LocalizationManager).GetField("_source", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            typeof(LocalizationManager).GetField("_currentLanguage", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        [Fact]
        public void AKeyTranslatesFromTheShippedSource()
        {
            Assert.Equal("Invite only", Loc.Translate(Loc.Key.clan_type_inviteonly));
            Assert.Equal("Valor", Loc.Translation.genaral_valor);
        }

        [Fact]
        public void ParametersFillTheirPlaceholdersByPosition()
        {
            FrameLoop.RegisterResource(LocalizationManager.SourceName, new TextAsset(
                "Key,English\n" +
                "clan.membercount,\"{[0]} of {[1]} members\"\n" +
                "general.place,Place {[0]}\n"));

            Assert.Equal("12 of 30 members", Loc.Translate(Loc.Key.clan_membercount, "12", "30"));
            // A later call with fewer parameters does not see the earlier call's values.
            Assert.Equal("3 of {[1]} members", Loc.Translate(Loc.Key.clan_membercount, "3"));
            Assert.Equal("Place 2", Loc.Translate(Loc.Key.general_place, new Dictionary<string, object> { { "0", 2 } }));
        }
    }
}
