/*
 * Runs ZenteVel task groups. A hex read chained into a dump write is round-tripped through
 * in-memory files. A group must stop at the task that fails. Device reservations must hold later
 * groups back until they are released.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using ZalnoRix.Main;
using ZenteVel.Devices;
using ZenteVel.IntelHex;
using ZenteVel.Memory;
using ZenteVel.Tasks;
using Xunit;

namespace EvlaLinConfigurator.Tests.ZenteVelTests
{
    public class TaskGroupDumpTests
    {
        private static object RunGroup(TaskGroup Group)
        {
            object Result = null;
            // The Finished sender is captured as the result; this only works if the group raises
            // Finished before Start returns, otherwise null comes back.
            Group.Finished += (Sender, E) => Result = Sender;
            Group.Start();
            return Result;
        }

        [Fact]
        public void GroupCopiesDumpAndTheWrittenIntelHexReadsBackToTheSameMemory()
        {
            var Dump = new Mem();
            Dump.Add(new DataSegment(0x10, 20, new byte[20] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16, 17, 18, 19, 20 }));
            Dump.Add(new DataSegment(0x40, 40, Enumerable.Repeat((byte)0xA5, 40).ToArray()));
            // Expected is taken before the round trip, so the gap between 0x24 and 0x3F is part of
            // the comparison too.
            byte[] Expected = Dump.ConvertToByteArray();
            var Source = new HexPackage();
            Source.AddDataDump(Dump);
            var SourceFile = new MemFile();
            SourceFile.SaveSync(Source.GetPackage());
            var DumpFile = new MemFile();

            // No device list, so nothing is reserved.
            var Group = new TaskGroup(null);
            Group.AddTask(new ReadDumpFileTask(SourceFile, new HexPackage()), "Read");
            // Create writes the dump that the preceding Read task produced.
            Group.AddTask(new CreateDumpFileTask(DumpFile, new HexPackage()), "Create");

            Assert.Equal(TaskResult.Finished, RunGroup(Group));
            Assert.True(Group.IsFinished);
            Assert.Equal(100, Group.Progress);
            var ReadBack = new ReadDumpFileTask(DumpFile, new HexPackage());
            ReadBack.Start(null, CancellationToken.None);
            // Reading the written file back must give the same bytes as the original dump.
            Assert.Equal(Expected, ReadBack.GetOutputDs().ConvertToByteArray());

            // A record in the middle whose data no longer fits its checksum fails the read whole.
            string[] Lines = Encoding.UTF8.GetString(SourceFile.Bytes).Split('\n');
            // In an Intel HEX record, index 9 follows the colon, count, address and type (1 + 2 +
            // 4 + 2 characters), so this flips the first data digit and leaves the checksum stale.
            Lines[1] = Lines[1].Substring(0, 9) + (Lines[1][9] == '0' ? '1' : '0') + Lines[1].Substring(10);
            var Damaged = new ReadDumpFileTask(new MemFile { Bytes = Encoding.UTF8.GetBytes(string.Join("\n", Lines)) }, new HexPackage());
            Damaged.Start(null, CancellationToken.None);
            Assert.Equal(TaskResult.Error, Damaged.TaskStatus());
            Assert.Equal(TaskError.SETTING_FILE_CORRUPT, Damaged.GetError);
            // On a failed read no output is offered.
            Assert.False(Damaged.IsDsAvailable());
        }

        [Fact]
        public void GroupStopsWithTheErrorOfTheTaskThatFails()
        {
            var Group = new TaskGroup(null);
            var Second = new ReadDumpFileTask(new MemFile(), new HexPackage());
            // Without a previous task there is no dump to write.
            Group.AddTask(new CreateDumpFileTask(new MemFile(), new HexPackage()), "Create");
            Group.AddTask(Second, "Read");

            Assert.Equal(TaskResult.Error, RunGroup(Group));
            // Create with no task before it fails with code 9000, and the group stops there.
            Assert.Equal(9000, Group.ErrorCode);
            Assert.Equal(TaskResult.NotStarted, Second.TaskStatus());
        }

        /// <summary>A task that runs until the test finishes it.</summary>
        private class HeldTask : TaskBase
        {
            /// <summary>
            /// Stays InProgress and raises no update, so the group waits until Finish is called.
            /// </summary>
            public override void Start(ITask Source, CancellationToken Token) { _Result = TaskResult.InProgress; }
            public void Finish() { _Result = TaskResult.Finished; OnUpdate(TaskUpdateType.Finished); }
        }

        [Fact]
        public void ASecondReservationHoldsItsDeviceAgainstLaterGroups()
        {
            TaskGroup Group(string Key, bool Reserve, ITask Task)
            {
                // Each group names one device by key and reserves it only when Reserve is set.
                var G = new TaskGroup(new List<DeviceIdent> { new DeviceIdent(Key, 1) }) { Reserve = Reserve };
                G.AddTask(Task);
                return G;
            }
            HeldTask A = new HeldTask(), B = new HeldTask(), Later = new HeldTask();
            Group("RESERVE_A", true, A).Start();
            // A and B reserve different keys, so both start.
            Group("RESERVE_B", true, B).Start();
            Group("RESERVE_B", false, Later).Start();
            // Later names B's key while B holds it, so it is kept waiting.
            Assert.Equal(TaskResult.NotStarted, Later.TaskStatus());
            B.Finish();
            // Released by B, the buffered group starts.
            Assert.Equal(TaskResult.InProgress, Later.TaskStatus());
            Later.Finish();
            // Finishing the remaining tasks leaves none of the groups running.
            A.Finish();
        }
    }
}
