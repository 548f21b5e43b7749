/*
 * Converts every workflow user's task list into server task objects, filed in year and month
 * folders under a tasks root. ExportTasks first walks the user list to map each known person to a
 * workflow id. It then walks each user's task rows, and ExportUserTasks builds each task through a
 * TaskCreator and passes its attachment and correspondence rows to ExportTaskAttachments and
 * ExportTaskChat. PluginDataSetExporter feeds rows one at a time, and the extra arguments given to
 * it reach the callbacks as the param array, by position. Year and month folders are shared across
 * users in _taskFolders and upserted only after all tasks, followed by the root.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Welletec.AppPlugin;
using Welletec.Pilot.Common;
using Welletec.Pilot.Converter.Cache;
using Welletec.Pilot.Converter.Tasks;
using Welletec.Pilot.Converter.Tools;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Api.Contracts;
using log4net;

namespace Welletec.Pilot.Converter
{
    internal class TasksExporter
    {
        private readonly IAppWorkFlow _appWorkFlow;
        private readonly IImportApi _importApi;
        private readonly PluginDataSetExporter _dataSetExporter;
        private readonly OrganozationUnitsCache _unitsCache;
        private readonly ObjectsStorage _storage;
        private readonly ILog _logger;
        private readonly IExceptionListener _exceptionListener;

        /// <summary>
        /// Maps each person to a workflow user id. ExportUserList fills it and ExportTasks reads it
        /// to request each task list; Dictionary.Add throws if the same person key comes up twice.
        /// </summary>
        private readonly Dictionary<DPerson, int> _users = new Dictionary<DPerson, int>();
        /// <summary>
        /// Maps a year key to its year folder plus that year's month folders keyed by month number.
        /// GetMonthObject builds it lazily, and it lives as long as the exporter, so a second
        /// ExportTasks call reuses the same folders.
        /// </summary>
        private readonly Dictionary<string, KeyValuePair<DObject, Dictionary<string, DObject>>> _taskFolders;


        public TasksExporter(IAppWorkFlow appWorkFlow, 
            IImportApi importApi,
            PluginDataSetExporter dataSetExporter, 
            OrganozationUnitsCache unitsCache, 
            ObjectsStorage storage, 
            ILog infoLogger,
            IExceptionListener exceptionListener)
        {
            _appWorkFlow = appWorkFlow;
            _importApi = importApi;
            _dataSetExporter = dataSetExporter;
            _unitsCache = unitsCache;
            _storage = storage;
            _logger = infoLogger;
            _exceptionListener = exceptionListener;

            _taskFolders = new Dictionary<string, KeyValuePair<DObject, Dictionary<string, DObject>>>();
        }

        /// <summary>
        /// Order matters: _users is empty until the user list has been exported, so that step must
        /// precede the task loop. Folders are upserted here, after every task row has been
        /// processed.
        /// </summary>
        public void ExportTasks(DObject tasksRoot, IEnumerable<MType> types)
        {
            _logger.AddHeader("Tasks");
            IPluginDataSet srcDs = _appWorkFlow.GetUserList();
            _dataSetExporter.ExportDs(srcDs, ExportUserList, string.Empty);

            foreach (var user in _users)
            {
                srcDs = _appWorkFlow.GetTaskListForUser(user.Value, 2, 11, 2);
                var taskMessage = $"Экспорт заданий для {user.Key.Login}";
                _dataSetExporter.ExportDs(srcDs, ExportUserTasks, taskMessage, user.Key, tasksRoot, types);
            }

            foreach(var taskFolder in _taskFolders)
            {
                _importApi.UpsertObject(taskFolder.Value.Key);
                foreach (var month in taskFolder.Value.Value)
                {
                    _importApi.UpsertObject(month.Value);
                }
            }
            _importApi.UpsertObject(tasksRoot);
        }


        /// <summary>
        /// A row whose _NAME login has no matching person in the units cache is skipped, so that
        /// user's tasks are never requested.
        /// </summary>
        private void ExportUserList(IPluginDataSet src, object[] param)
        {
            var login = src.AsString("_NAME");
            var user = _unitsCache.GetPerson(login);
            if (user == null)
                return;

            var id = src.AsInteger("_ID");
            _users.Add(user, id);
        }

        /// <summary>
        /// Drops the row when IsValid fails, the process kind is unknown or the executor login is
        /// unknown. Otherwise it builds the task in its month folder, adds attachments and chat,
        /// upserts the objects made by the TaskCreator and logs the source operation id with the
        /// new object id.
        /// </summary>
        private void ExportUserTasks(IPluginDataSet src, object[] param)
        {
            var user = param[0] as DPerson;
            var tasksRoot = param[1] as DObject;
            var types = param[2] as IEnumerable<MType>;

            if (!IsValid(src))
                return;

            // A fresh TaskCreator per row, so GetCreatedObjects below returns only objects made
            // through this row's creator.
            var taskCreator = new TaskCreator(types);

            var processName = src.AsString("_ROUTENAME");
            var processKind = GetProcessKind(processName);
            if (processKind == TBProcessKindExp.bpkUnknown)
                return;

            var taskName = src.AsString("_TASK");

            var executorName = src.AsString("_USERNAME");
            var executor = _unitsCache.GetPerson(executorName);
            if (executor == null)
                return;

            // FirstOrDefault gives 0 when the executor has no positions, and that case falls back
            // to position 1.
            var position = executor.Positions.FirstOrDefault();
            var executorPosition = 1;
            if (position != 0)
                executorPosition = position;

            var dateOfAssignment = src.AsDateTime("_DATE_CREATE_BP");
            var deadline = src.AsDateTime("_DATE_CRITICAL");
            var taskState = src.AsInteger("_STATE");
            var taskWfState = src.AsInteger("_WF_STATE");
            // Every kind except familiarization gets a validation phase; only the agree kind is
            // marked as an agreement.
            var validationPhase = processKind != TBProcessKindExp.bpkTaskFamiliarization;
            var isAgreement = processKind == TBProcessKindExp.bpkTaskAgree;

            var state = GetState(taskWfState, taskState);
            DObject reportObject;
            var monthFolder = GetMonthObject(taskCreator, tasksRoot, user, dateOfAssignment);
            var taskObjectBuilder = taskCreator.NewTask(monthFolder, user, GetTaskTitle(processName), taskName, out reportObject)
                .SetExecutor(executorPosition)
                .SetDateOfAssignment(dateOfAssignment)
                .SetDeadline(deadline)
                .SetState(state)
                .SetValidationPhase(validationPhase)
                .SetIsAgreement(isAgreement);

            // The completion date is read only for removed or completed tasks.
            if (state == State.REMOVED || state == State.COMPLETED)
            {
                DateTime taskCompleteDate = src.AsDateTime("_DATE_STOP");
                taskObjectBuilder.SetDateOfCompletion(taskCompleteDate);
            }


            // The start date is set for every state except new, need-send and delegated.
            if (state != State.NEW && state != State.NEED_SEND && state != State.DELEGATED)
            {
                DateTime taskStartDate = src.AsDateTime("_DATE_START");
                taskObjectBuilder.SetDateOfStart(taskStartDate);
            }

            // The route id keys both the attachment and correspondence lookups, and it reaches
            // GenerateError through the attachment callback's param.
            var routeId = src.AsInteger("_ID_ROUTE");

            // вложения задания

            var pdmId = src.AsInteger("_PDM_ID");
            // A zero _PDM_ID means the task has no document attachments, so the attachment list
            // isn't requested.
            if (pdmId != 0)
            {
                var attachesSet = _appWorkFlow.GetAttachDocumentListIntoProcess(routeId);
                _dataSetExporter.ExportDs(attachesSet, ExportTaskAttachments, string.Empty, taskObjectBuilder, processName, routeId, user);
            }

            // переписка в задании

            var chatDataSet = _appWorkFlow.GetCorrespondenceList(routeId);
            // A data set with no columns is treated as having no correspondence.
            if (chatDataSet.FieldCount != 0)
            {
                // Messages go under reportObject, the object NewTask returned through its out
                // parameter.
                _dataSetExporter.ExportDs(chatDataSet, ExportTaskChat, string.Empty, taskObjectBuilder, reportObject, taskCreator);
            }

            // Runs after attachment and chat export, so any objects those steps created through
            // taskCreator are sent too.
            foreach (var createdObject in taskCreator.GetCreatedObjects())
            {
                _importApi.UpsertObject(createdObject);
            }
            _logger.InfoFormat("[{0}]-[{1}]", src.AsInteger("_ID_OPERATION"), taskObjectBuilder.GetCreatedObject().Id);
        }

        /// <summary>
        /// Param holds the builder, process name, route id and list owner, in that order. If no
        /// stored object exists for _PDM_OBJECT_ID, an error is reported and the row is skipped;
        /// otherwise the object is attached, upserted and stored again under the same id.
        /// </summary>
        private void ExportTaskAttachments(IPluginDataSet src, object[] param)
        {
            var taskObject = param[0] as TaskObjectBuilder;
            if (taskObject == null)
                return;

            var versionId = src.AsInteger("_PDM_OBJECT_ID");
            var attachObj = _storage.RestoreObject(versionId);
            if (attachObj == null)
            {
                GenerateError(param, versionId);
                return;
            }

            taskObject.AddInitiatorAttachments(attachObj);
            _importApi.UpsertObject(attachObj);
            _storage.StoreObject(versionId, attachObj);
        }

        /// <summary>
        /// Reports a missing attachment through the exception listener instead of throwing. The
        /// route id arrives boxed, so the as int? cast recovers it, and a missing owner leaves the
        /// name empty.
        /// </summary>
        private void GenerateError(object[] param, int versionId)
        {
            var taskTitle = param[1] as string;
            var processId = param[2] as int?;
            var initiator = param[3] as DPerson;

            var initiatorName = "";
            if (initiator != null)
            {
                initiatorName = initiator.Login;
            }
            var message = $"Не удалось найти вложение (Id = \"{versionId}\") к заданию (bpId = {processId}, bpTitle={taskTitle}). " +
                          $"Возможно оно было удалено. Инициатор задания {initiatorName}";
            _exceptionListener.HandleError(new ConverterException(message));
        }

        /// <summary>
        /// Param holds the builder, the report object and the TaskCreator. A row is dropped if any
        /// of these is missing, if the message is a system one or if the author is unknown;
        /// otherwise the message is created under the report object with its body and send time.
        /// </summary>
        private void ExportTaskChat(IPluginDataSet src, object[] param)
        {
            var taskObject = param[0] as TaskObjectBuilder;
            if (taskObject == null)
                return;

            var taskObj = param[1] as DObject;
            if (taskObj == null)
                return;

            var creator = param[2] as TaskCreator;
            if (creator == null)
                return;

            if (!IsValidChatMessage(src))
                return;

            var authorLogin = src.AsString("_AUTHOR_USER");
            var author = _unitsCache.GetPerson(authorLogin);
            if (author == null)
                return;

            var body = src.AsString("_MSG_BODY");
            var createTime = src.AsDateTime("_DATE_SEND");

            creator.CreateTaskMessage(taskObj, author)
                .SetMessageText(body)
                .SetMessageSendTime(createTime);
        }

        #region Helper

        /// <summary>
        /// Returns the month folder for the assignment date, creating the year and month folders
        /// through the given creator the first time they are needed. Keys are invariant and
        /// unpadded, so month 3 gives the key "3", not "03". Each folder keeps the initiator of the
        /// first task that needed it and is reused for later users.
        /// </summary>
        private DObject GetMonthObject(TaskCreator taskCreator, DObject taskRoot, DPerson initiator, DateTime dateOfAssignment)
        {
            var yearKey = dateOfAssignment.Year.ToString(CultureInfo.InvariantCulture);
            var monthKey = dateOfAssignment.Month.ToString(CultureInfo.InvariantCulture);

            KeyValuePair<DObject, Dictionary<string, DObject>> yearObject;
            if (!_taskFolders.TryGetValue(yearKey, out yearObject))
            {
                var year = taskCreator.CreateTaskFolder(taskRoot, yearKey, initiator);
                yearObject = new KeyValuePair<DObject, Dictionary<string, DObject>>(year, new Dictionary<string, DObject>());
                _taskFolders.Add(yearKey, yearObject);
            }

            DObject monthObj;
            if (!yearObject.Value.TryGetValue(monthKey, out monthObj))
            {
                monthObj = taskCreator.CreateTaskFolder(yearObject.Key, monthKey, initiator);
                yearObject.Value.Add(monthKey, monthObj);
            }

            return monthObj;
        }

        /// <summary>
        /// Returns the text after the first '}', so "{x}Review" gives "Review". Without a brace,
        /// IndexOf returns -1 and the whole name comes back; a null name throws, is reported and
        /// yields an empty string.
        /// </summary>
        private string GetTaskTitle(string processName)
        {
            try
            {
                var index = processName.IndexOf('}');
                return processName.Substring(index + 1);
            }
            catch (Exception ex)
            {
                var message = "Имя процесса: " + processName;
                _exceptionListener.HandleError(new ConverterException(message, ex));
                return string.Empty;
            }
        }

        /// <summary>
        /// Classifies the process by searching the prefix, up to and including the first '}', for
        /// fixed substrings, tested in the order written so the first hit wins. Without a brace,
        /// Remove(0) leaves an empty prefix and the result is unknown; a null name is reported and
        /// also yields unknown.
        /// </summary>
        private TBProcessKindExp GetProcessKind(string processName)
        {
            try
            {
                var index = processName.IndexOf('}');
                var guid = processName.Remove(index + 1);
                if (guid.Contains("03"))
                    return TBProcessKindExp.bpkTaskAgree;
                else if (guid.Contains("FF"))
                    return TBProcessKindExp.bpkTaskFamiliarization;
                else if (guid.Contains("02"))
                    return TBProcessKindExp.bpkTask;
                else if (guid.Contains("04"))
                    return TBProcessKindExp.bpkTask;
                else if (guid.Contains("06"))
                    return TBProcessKindExp.bpkTask;
                // В ЛОЦМАН:ПГС в исполнение и согласование - одно и тоже вид процесса
                // Несогласованность значений с 02 и 04... Но тут уж ничего поделать нельзя.
                else if (guid.Contains("05"))
                    return TBProcessKindExp.bpkTaskAgree;
                else
                    return TBProcessKindExp.bpkUnknown;
            }
            catch (Exception ex)
            {
                var message = "Имя процесса: " + processName;
                _exceptionListener.HandleError(new ConverterException(message, ex));
                return TBProcessKindExp.bpkUnknown;
            }
        }

        /// <summary>
        /// Получение статуса задания из пары значений _WF_STATE и _STATE
        /// </summary>
        private State GetState(int wfState, int state)
        {
            // The workflow-state checks run before the switch and override it. For example,
            // wfState 1 with state 4 gives REMOVED, while wfState 3 with state 4 reaches the
            // switch and gives COMPLETED; any state value not listed falls to NEW.
            if (wfState == 0)
                return State.NEW;
            if (wfState == 1 && state == 4)
                return State.REMOVED;
            if (wfState == 2)
                return State.NEED_SEND;

            switch (state)
            {
                case 2:
                    return State.DELEGATED;
                case 3:
                    return State.ON_VALIDATION;
                case 4:
                    return State.COMPLETED;
                case 6:
                    return State.COMPLETED;
                default:
                    return State.NEW;
            }
        }

        /// <summary>
        /// A row is kept only when the owner and the executor are both non-empty and differ, so a
        /// task assigned to its own creator is skipped.
        /// </summary>
        private bool IsValid(IPluginDataSet src)
        {
            // _OWNERNAME - создатель задания
            var owner = src.AsString("_OWNERNAME");
            if (string.IsNullOrEmpty(owner))
                return false;

            // _USERNAME - исполнитель задания
            var user = src.AsString("_USERNAME");
            if (string.IsNullOrEmpty(user))
                return false;

            if (owner == user)
                return false;

            return true;
        }

        /// <summary>
        /// Subjects that are empty, start with the system prefix or equal either of the two marker
        /// values are dropped. All of these comparisons are case-sensitive.
        /// </summary>
        private bool IsValidChatMessage(IPluginDataSet src)
        {
            // _MSG_SUBJECT - Тема чат-сообщения
            var subject = src.AsString("_MSG_SUBJECT");
            if (string.IsNullOrEmpty(subject))
                return false;
            // она всегда должна начинаться на ЛОЦМАН WorkFlow, если это системное сообщение
            if (subject.StartsWith(@"ЛОЦМАН WorkFlow -"))
                return false;
            if (subject == "{NewTask}")
                return false;
            if (subject == "{SetToWork}")
                return false;

            return true;
        }

        #endregion
    }
}
