/*
 * Builds task objects with TaskCreator over the types of a fresh server import and checks how they
 * are nested and which attributes they carry. Private TasksExporter methods are called by
 * reflection: the state mapping, the process kind read from the route name, and the error report
 * for an attachment that cannot be found in ObjectsStorage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Welletec.AppPlugin;
using Welletec.Pilot.Converter.Cache;
using Welletec.Pilot.Converter.Tasks;
using Welletec.Pilot.DataClasses;
using Xunit;

namespace Welletec.Pilot.Converter.Tests
{
    public class TasksTests
    {
        private static IEnumerable<MType> ServerTypes()
        {
            // The types come from the metadata of an import just started on the server.
            return TestServer.Connect(out var root).StartImport("Tasks", root, root).Metadata.Types;
        }

        private static string Attribute(DObject obj, string name) => obj.Attributes[name].ToString();

        [Fact]
        public void NewTaskBuildsWorkflowStageTaskAndChatInItsFolder()
        {
            var types = ServerTypes().ToList();
            int TypeId(string name) => types.Single(t => t.Name == name).Id;
            var creator = new TaskCreator(types);
            var tasksRoot = new DObject { Id = Guid.NewGuid(), Access = { new DAccessRecord { OrgUnitId = 3, Level = AccessLevel.Full } } };
            var initiator = new DPerson { Id = 1, Positions = { 3 } };
            var deadline = new DateTime(2019, 3, 11);

            // Year and month folders hang one inside the other. NewTask builds workflow, stage,
            // task and chat below the month, so six objects are created in all.
            var year = creator.CreateTaskFolder(tasksRoot, "2019", initiator);
            var month = creator.CreateTaskFolder(year, "3", initiator);
            // Each setter returns the builder, and GetCreatedObject ends the chain with the
            // DObject.
            var task = creator.NewTask(month, initiator, "Выпуск документации", "Проверить чертежи", out var chat)
                .SetExecutor(4).SetDeadline(deadline).SetState(State.COMPLETED).GetCreatedObject();

            var created = creator.GetCreatedObjects().ToList();
            Assert.Equal(6, created.Count);
            var workflow = created.Single(o => o.TypeId == TypeId("Task_Workflow"));
            var stage = created.Single(o => o.TypeId == TypeId("Task_Stage"));
            Assert.Equal("2019", Attribute(year, "Name"));
            Assert.Equal(year.Id, Assert.Single(tasksRoot.Children).ObjectId);
            Assert.Equal(month.Id, workflow.ParentId);
            Assert.Equal(workflow.Id, stage.ParentId);
            // The first stage gets order 1.
            Assert.Equal("1", Attribute(stage, "order"));
            Assert.Equal(stage.Id, task.ParentId);
            Assert.Equal(TypeId("Task"), task.TypeId);
            Assert.Equal(task.Id, chat.ParentId);
            Assert.Equal(TypeId("Chat_type"), chat.TypeId);
            Assert.Equal("Выпуск документации", Attribute(task, "title"));
            Assert.Equal("Проверить чертежи", Attribute(task, "description"));
            Assert.Equal(3, task.GetInitiatorPosition());
            // The executor is stored as the text of its id, and the state by its enum name.
            Assert.Equal("4", Attribute(task, "executor"));
            Assert.Equal("COMPLETED", Attribute(task, "state"));
            Assert.Equal(deadline, task.Attributes["deadline"].DateValue);
            Assert.Equal(3, Assert.Single(task.Access).OrgUnitId);
            Assert.Contains(task.Children, c => c.ObjectId == chat.Id);

            // A message's creator comes from the person passed in, and a message has no title
            // attribute.
            var message = creator.CreateTaskMessage(chat, new DPerson { Id = 2 }).SetMessageText("1:100").GetCreatedObject();
            Assert.Equal("1:100", Attribute(message, "text"));
            Assert.Equal(2, message.CreatorId);
            Assert.False(message.Attributes.ContainsKey("title"));
        }

        private static object Call(TasksExporter exporter, string method, params object[] args)
        {
            // Only non-public instance methods are searched, and args is passed to Invoke
            // unchanged.
            return typeof(TasksExporter).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(exporter, args);
        }

        private static TasksExporter NewExporter(RecordingListener listener, ObjectsStorage storage = null)
        {
            // Only the units cache, the storage and the listener are given; the methods called
            // here need nothing else.
            return new TasksExporter(null, null, null, new OrganozationUnitsCache(), storage, null, listener);
        }

        /// <summary>
        /// Workflow state 0 gives NEW, 1 gives REMOVED and 2 gives NEED_SEND. Under workflow state
        /// 3 the task state decides: 2 gives DELEGATED, 3 gives ON_VALIDATION, 4 or 6 gives
        /// COMPLETED, and 1 gives NEW.
        /// </summary>
        [Theory]
        [InlineData(0, 4, "NEW")]
        [InlineData(1, 4, "REMOVED")]
        [InlineData(2, 3, "NEED_SEND")]
        [InlineData(3, 2, "DELEGATED")]
        [InlineData(3, 3, "ON_VALIDATION")]
        [InlineData(3, 4, "COMPLETED")]
        [InlineData(3, 6, "COMPLETED")]
        [InlineData(3, 1, "NEW")]
        public void WorkflowAndTaskStatesMapToOneState(int wfState, int state, string expected)
        {
            Assert.Equal(expected, Call(NewExporter(new RecordingListener()), "GetState", wfState, state).ToString());
        }

        /// <summary>
        /// The prefix in braces sets the kind: 03 and 05 give agreement, FF gives familiarization
        /// and 02 a plain task. An unlisted prefix such as 99, or a name with no braces, gives
        /// bpkUnknown.
        /// </summary>
        [Theory]
        [InlineData("{03}Согласование", TBProcessKindExp.bpkTaskAgree)]
        [InlineData("{FF}Ознакомление", TBProcessKindExp.bpkTaskFamiliarization)]
        [InlineData("{02}Выпуск", TBProcessKindExp.bpkTask)]
        [InlineData("{05}Исполнение", TBProcessKindExp.bpkTaskAgree)]
        [InlineData("{99}Другой", TBProcessKindExp.bpkUnknown)]
        [InlineData("Без скобок 03", TBProcessKindExp.bpkUnknown)]
        public void ProcessKindComesFromTheRouteNamePrefix(string routeName, TBProcessKindExp kind)
        {
            Assert.Equal(kind, Call(NewExporter(new RecordingListener()), "GetProcessKind", routeName));
        }

        [Fact]
        public void MissingAttachmentIsReportedWithWhatWentWrong()
        {
            var listener = new RecordingListener();
            using (var storage = new ObjectsStorage(new HashSet<int>(), listener))
            {
                // The one row names object 13, and the fresh storage holds no such object.
                var rows = PluginDataSet.Of(new[] { 13 }, ("_PDM_OBJECT_ID", v => v));
                var builder = new TaskObjectBuilder(new MType[0], new DObject());

                // With two arguments after the name, params passes them as given, so the method
                // gets the row set and an object array holding the builder, route name, number and
                // person.
                Call(NewExporter(listener, storage), "ExportTaskAttachments", rows, new object[] { builder, "{02}Выпуск", 500, new DPerson { Login = "ivanov" } });

                var error = Assert.IsType<ConverterException>(Assert.Single(listener.Errors));
                // Either the inner or the outer message may hold the text, so the test accepts
                // whichever is there; it must name the object id and the person's login.
                var shown = error.InnerException?.Message ?? error.Message;
                Assert.Contains("Id = \"13\"", shown);
                Assert.Contains("ivanov", shown);
            }
        }
    }
}
