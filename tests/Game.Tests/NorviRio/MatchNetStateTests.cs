/*
 * Round-trips the character and player controller net states through a DataWriter, once whole and
 * once as a delta against a previous state. Both reads must agree field by field. Written turns a
 * writing callback into a reader over a separate copy of the bytes that were written.
 */
using System;
using Neon.Core.IO;
using NorviRio.Data;
using Xunit;

namespace Game.Tests.NorviRio
{
    public class MatchNetStateTests
    {
        /// <summary>
        /// Flushes, then copies only buffer.Length bytes out of the internal array, which can be
        /// longer. The copy is made before Dispose, so the returned reader does not depend on the
        /// writer's buffer.
        /// </summary>
        private static DataReader Written(Action<DataWriter> write)
        {
            DataWriter writer = DataWriter.Get();
            write(writer);
            writer.Flush();
            ByteBuffer buffer = writer.BaseWriter.InternalBuffer;
            byte[] bytes = new byte[buffer.Length];
            Array.Copy(buffer.InternalBuffer, bytes, buffer.Length);
            writer.Dispose();
            return DataReader.Get(bytes, bytes.Length);
        }

        /// <summary>
        /// Every field except position, angle and the owner flag gets a fixed value, so two states
        /// differ only where a test sets them.
        /// </summary>
        private static CharacterEntityNetState Character(float x, float y, float angle, bool isOwner)
        {
            CharacterEntityNetState state = new CharacterEntityNetState();
            state.PosX = x;
            state.PosY = y;
            state.Angle = angle;
            state.OwnerID = 7;
            state.IsOwner = isOwner;
            state.LastProcessedInputSequence = 300;
            state.Health = 80;
            state.PrimaryAmmo = 4;
            return state;
        }

        [Fact]
        public void ACharacterStateReadsBackWholeAndAsADeltaThroughItsBaseStates()
        {
            CharacterEntityNetState previous = Character(10.5f, -3.25f, 90f, true);
            // Against previous, PosX, Angle and PrimaryAmmo change while PosY and the fixed fields
            // stay the same. The delta must therefore carry the changes and take the rest from
            // previous.
            CharacterEntityNetState current = Character(12.125f, -3.25f, 271.5f, true);
            current.PrimaryAmmo = 3;

            CharacterEntityNetState whole = new CharacterEntityNetState();
            whole.Deserialize(Written(current.Serialize));
            CharacterEntityNetState delta = new CharacterEntityNetState();
            delta.DeltaDeserialize(previous, Written(w => current.DeltaSerialize(previous, w)));

            foreach (CharacterEntityNetState read in new[] { whole, delta })
            {
                // Positions and angles are compared to 3 and 2 decimal places, which allows for
                // any rounding in the encoding.
                Assert.Equal(12.125f, read.PosX, 3);
                Assert.Equal(-3.25f, read.PosY, 3);
                Assert.Equal(271.5f, read.Angle, 2);
                Assert.Equal((ushort)7, read.OwnerID);
                Assert.True(read.IsOwner);
                Assert.Equal((ushort)300, read.LastProcessedInputSequence);
                Assert.Equal((byte)80, read.Health);
                Assert.Equal((ushort)3, read.PrimaryAmmo);
            }
            // The cast selects the ISerializable overload, and a base state of another type must
            // be refused with InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => current.DeltaSerialize((ISerializable)new PlayerControllerNetState(), DataWriter.Get()));
        }

        [Fact]
        public void APlayerStateReadsBackWholeAndAsADelta()
        {
            PlayerControllerNetState previous = new PlayerControllerNetState { Name = "Ada", PlayerID = 2, Team = 1, Kills = 1, PerkCharge = 0.25f };
            // Score, ClanTag, ControlledEntity and IsOwner are unset in previous and set here,
            // while Name is equal, so the delta read can get Name only from previous.
            PlayerControllerNetState current = new PlayerControllerNetState { Name = "Ada", PlayerID = 2, Team = 2, Kills = 3, Score = 450, PerkCharge = 0.5f, ClanTag = "NR", ControlledEntity = 12, IsOwner = true };

            PlayerControllerNetState whole = new PlayerControllerNetState();
            whole.Deserialize(Written(current.Serialize));
            PlayerControllerNetState delta = new PlayerControllerNetState();
            delta.DeltaDeserialize(previous, Written(w => current.DeltaSerialize(previous, w)));

            foreach (PlayerControllerNetState read in new[] { whole, delta })
            {
                Assert.Equal("Ada", read.Name);
                Assert.Equal((byte)2, read.Team);
                Assert.Equal((byte)3, read.Kills);
                Assert.Equal((ushort)450, read.Score);
                Assert.Equal(0.5f, read.PerkCharge);
                Assert.Equal("NR", read.ClanTag);
                Assert.Equal(12u, read.ControlledEntity);
                Assert.True(read.IsOwner);
            }
        }
    }
}
