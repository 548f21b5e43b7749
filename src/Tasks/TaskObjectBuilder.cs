/*
 * Fills one task-tree object: each setter writes one server attribute of the wrapped object and
 * returns the builder, so calls chain. An attribute is written only when the object's type, found
 * among the given types, declares it, or when the type is not among them. The extensions read back
 * what SetTitle and SetInitiator wrote.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Converter.Tasks
{
    internal class TaskObjectBuilder
    {
        /// <summary>
        /// TaskObjectExtensions reads these two names back, so changing either constant changes
        /// both where the attribute is written and where it is read.
        /// </summary>
        internal const string TitleAttribute = "title";
        internal const string InitiatorAttribute = "initiator";

        private readonly DObject _obj;
        private readonly MType _type;

        public TaskObjectBuilder(IEnumerable<MType> types, DObject obj)
        {
            _obj = obj;
            // If no given type has obj.TypeId, _type stays null and SetValue then writes every
            // attribute without checking. If several types share that id, the first one is used.
            _type = types.FirstOrDefault(t => t.Id == obj.TypeId);
        }

        public TaskObjectBuilder SetAccess(List<DAccessRecord> access)
        {
            // The access list is copied into a new list, so later changes to the caller's list do
            // not reach the object, but the records themselves are shared.
            _obj.Access = new List<DAccessRecord>(access);
            return this;
        }

        public TaskObjectBuilder SetTitle(string title) => SetAttribute(TitleAttribute, title);

        public TaskObjectBuilder SetDescription(string description) => SetAttribute("description", description);

        public TaskObjectBuilder SetInitiator(int positionId) => SetValue(InitiatorAttribute, positionId);

        public TaskObjectBuilder SetExecutor(int positionId) => SetValue("executor", positionId);

        /// <summary>
        /// The state is stored by its enum name: State.ON_VALIDATION is written as "ON_VALIDATION".
        /// </summary>
        public TaskObjectBuilder SetState(State state) => SetAttribute("state", state.ToString());

        public TaskObjectBuilder SetDateOfAssignment(DateTime date) => SetValue("dateOfAssignment", date);

        public TaskObjectBuilder SetDeadline(DateTime date) => SetValue("deadline", date);

        public TaskObjectBuilder SetDateOfStart(DateTime date) => SetValue("dateOfStart", date);

        public TaskObjectBuilder SetDateOfCompletion(DateTime date) => SetValue("dateOfCompletion", date);

        /// <summary>
        /// This flag is stored as a number, 1 for true and 0 for false, as are the two flags below.
        /// </summary>
        public TaskObjectBuilder SetIsVersion(bool value) => SetValue("isVersion", value ? 1 : 0);

        public TaskObjectBuilder SetValidationPhase(bool value) => SetValue("validationPhase", value ? 1 : 0);

        public TaskObjectBuilder SetIsAgreement(bool value) => SetValue("isAgreement", value ? 1 : 0);

        public TaskObjectBuilder SetStageOrder(long order) => SetValue("order", order);

        public TaskObjectBuilder SetMessageText(string text) => SetAttribute("text", text);

        public TaskObjectBuilder SetMessageSendTime(DateTime time) => SetValue("sendTime", time);

        public TaskObjectBuilder SetAttribute(string name, string value) => SetValue(name, value);

        /// <summary>
        /// Links the document to the task both ways with one relation id.
        /// </summary>
        public TaskObjectBuilder AddInitiatorAttachments(DObject document)
        {
            // Both relations get the same id so that the two sides pair up. Calling this twice for
            // the same document adds a second pair.
            var relationId = Guid.NewGuid();
            _obj.Relations.Add(new DRelation { Id = relationId, TargetId = document.Id, Type = RelationType.TaskAttachments });
            document.Relations.Add(new DRelation { Id = relationId, TargetId = _obj.Id, Type = RelationType.TaskAttachments });
            return this;
        }

        public DObject GetCreatedObject()
        {
            return _obj;
        }

        private TaskObjectBuilder SetValue(string name, DValue value)
        {
            // The name must match exactly. Setting a name again overwrites the earlier value, and
            // a skipped name leaves any earlier value unchanged.
            if (_type == null || _type.Attributes.Any(a => a.Name == name))
                _obj.Attributes[name] = value;
            return this;
        }
    }

    internal static class TaskObjectExtensions
    {
        public static string GetTaskTitle(this DObject obj)
        {
            // If the object has no title, this returns an empty string rather than null.
            return obj.Attributes.TryGetValue(TaskObjectBuilder.TitleAttribute, out var title) ? title.StrValue : string.Empty;
        }

        public static int GetInitiatorPosition(this DObject obj)
        {
            // A missing initiator or a null value gives 0, so 0 here means the object has no
            // initiator position.
            return obj.Attributes.TryGetValue(TaskObjectBuilder.InitiatorAttribute, out var initiator) ? (int)(initiator.IntValue ?? 0) : 0;
        }
    }
}
