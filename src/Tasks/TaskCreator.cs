/*
 * Builds an in-memory tree of task objects and records each one created so the caller can collect
 * them afterwards. NewTask creates a workflow under the given folder, a first stage under the
 * workflow, the task under that stage and a chat under the task. Each object is registered in its
 * parent's Children and starts with the parent's access. Type ids are looked up by name in the
 * supplied types. Messages and task folders go through the same creation path beneath an existing
 * chat or parent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Converter.Tasks
{
    internal class TaskCreator
    {
        private readonly IEnumerable<MType> _types;
        /// <summary>
        /// Filled by CreateNewObject; GetCreatedObjects returns this same set rather than a copy.
        /// </summary>
        private readonly HashSet<DObject> _createdObjects = new HashSet<DObject>();

        public TaskCreator(IEnumerable<MType> types)
        {
            _types = types;
        }

        public TaskObjectBuilder NewTask(DObject monthFolder, DPerson initiator, string title, string description, out DObject chatObject)
        {
            var taskId = Guid.NewGuid();
            // The workflow is created with an empty attachment list.
            var workflow = this.NewWorkflow(monthFolder, title, description, new Guid[0], initiator);
            var taskType = this.GetType("Task");
            // Order 1 makes this the first stage, and the task object is created beneath it.
            var firstStage = this.NewStage(workflow, 1, initiator);

            var taskObjectBuilder = CreateNewObject(taskId, firstStage, taskType.Id, initiator.Id)
                .SetTitle(workflow.GetTaskTitle())
                .SetDescription(description)
                .SetInitiator(workflow.GetInitiatorPosition())
                .SetState(State.Positive)
            .SetDateOfAssignment(DateTime.UtcNow)
            .SetIsVersion(false);

            var chatType = this.GetType("Chat_type");
            // The chat hangs under the task and is returned through the out parameter, while the
            // caller keeps the task builder.
            chatObject = CreateNewObject(Guid.NewGuid(), taskObjectBuilder.GetCreatedObject(), chatType.Id, initiator.Id).GetCreatedObject();

            return taskObjectBuilder;
        }

        public TaskObjectBuilder CreateTaskMessage(DObject chat, DPerson author)
        {
            var messageType = this.GetType("Chat_message_type");
            return this.CreateNewObject(Guid.NewGuid(), chat, messageType.Id, author.Id);
        }

        public IEnumerable<DObject> GetCreatedObjects()
        {
            return this._createdObjects;
        }

        private DObject NewWorkflow(DObject monthFolder, string title, string description, IEnumerable<Guid> attachments, DPerson initiator)
        {
            // A null title becomes an empty string.
            var taskTitle = title ?? string.Empty;
            var taskType = this.GetType("Task_Workflow");
            var objectid = Guid.NewGuid();
            // Uses the initiator's first position, or the default value when there is none.
            var initiatorPos = initiator.Positions.FirstOrDefault();

            return this.CreateNewObject(objectid, monthFolder, taskType.Id, initiator.Id)
                .SetTitle(taskTitle)
                .SetDescription(description)
                .SetInitiator(initiatorPos)
                .GetCreatedObject();
      }

        private DObject NewStage(DObject parentWorkflow, long order, DPerson initiator)
        {
            var stageType = this.GetType("Task_Stage");
            return this.CreateNewObject(Guid.NewGuid(), parentWorkflow, stageType.Id, initiator.Id)
                .SetStageOrder(order)
                .GetCreatedObject();
        }

        private MType GetType(string name)
        {
            // An unknown name yields a fresh MType instead of null, so callers reading Id do not
            // throw.
            return this._types.FirstOrDefault(x => x.Name == name) ?? new MType();
        }

        private TaskObjectBuilder CreateNewObject(Guid id, DObject parent, int typeId, int creatorId)
        {
            var createdObject = new DObject
            {
                Id = id,
                ParentId = parent.Id,
                TypeId = typeId,
                CreatorId = creatorId,
                Created = DateTime.UtcNow
            };

            // The object is recorded before it is linked to its parent and before any builder
            // setters run.
            this._createdObjects.Add(createdObject);

            parent.Children.Add(id, typeId);

            // Every new object starts with the parent's access, which later setters can override.
            return new TaskObjectBuilder(this._types, createdObject).SetAccess(parent.Access);
        }

        public DObject CreateTaskFolder(DObject parent, string name, DPerson creator)
        {
            var taskFolderType = GetType("Task_Folder");
            return CreateNewObject(Guid.NewGuid(), parent, taskFolderType.Id, creator.Id)
                .SetAttribute("Name", name)
                .SetAccess(parent.Access).GetCreatedObject();
        }
    }
}
