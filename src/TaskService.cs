/*
 * Handles task actions over the streamed message format. Each method rebuilds one task dataset
 * from the stream, builds a details object from the message headers, and calls RejectTasks,
 * CompleteTasks or ReopenTasks with one-element arrays. Complete, Freeze and Cancel share
 * TaskCompleteStream and CreateDetails and differ only in the CompleteActionEnum value they pass.
 * A message without a body or parts returns an empty DocResult.
 */
using System;
using System.ServiceModel.Activation;
using SelraNia.Common.ClientDataSets;
using SelraNia.Common.Types;

namespace SelraNia.Server.WebApp
{
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Required)]
    public class TaskService : TaskAPI, ITaskService
    {
        /// <summary>
        /// A rejection carries only the two comments, with no date or action.
        /// </summary>
        public DocResult Reject(TaskRejectStream task)
        {
            if (StreamTools.IsStreamEmpty(task))
            {
                return DocResult.Empty;
            }
            CDocDataSet ds = StreamTools.ReadClientData(task);
            TaskReject details = new TaskReject();
            details.Comment = task.Comment;
            details.RichComment = task.RichComment;
            return StreamTools.CreateResult(RejectTasks(task.AccoutID, new CDocDataSet[] { ds }, new TaskReject[] { details }));
        }

        public DocResult Complete(TaskCompleteStream task)
        {
            if (StreamTools.IsStreamEmpty(task))
            {
                return DocResult.Empty;
            }
            CDocDataSet ds = StreamTools.ReadClientData(task);
            // The completion date and recycle flag come from the headers as sent, with action
            // CompletionComplete.
            TaskComplete details = CreateDetails(task.Comment, task.RichComment, task.DateComplete, task.MoveToRecycle, CompleteActionEnum.CompletionComplete);
            return StreamTools.CreateResult(CompleteTasks(task.AccoutID, new CDocDataSet[] { ds }, new TaskComplete[] { details }));
        }

        public DocResult Freeze(TaskCompleteStream task)
        {
            if (StreamTools.IsStreamEmpty(task))
            {
                return DocResult.Empty;
            }
            CDocDataSet ds = StreamTools.ReadClientData(task);
            // Same as Complete, except that the action is Freeze.
            TaskComplete details = CreateDetails(task.Comment, task.RichComment, task.DateComplete, task.MoveToRecycle, CompleteActionEnum.Freeze);
            return StreamTools.CreateResult(CompleteTasks(task.AccoutID, new CDocDataSet[] { ds }, new TaskComplete[] { details }));
        }

        public DocResult Cancel(TaskCompleteStream task)
        {
            if (StreamTools.IsStreamEmpty(task))
            {
                return DocResult.Empty;
            }
            CDocDataSet ds = StreamTools.ReadClientData(task);
            TaskComplete details = CreateDetails(task.Comment, task.RichComment, task.DateComplete, task.MoveToRecycle, CompleteActionEnum.Cancel);
            return StreamTools.CreateResult(CompleteTasks(task.AccoutID, new CDocDataSet[] { ds }, new TaskComplete[] { details }));
        }

        /// <summary>
        /// Reopen takes the task ID from the dataset's primary doc rather than from a header, and
        /// reopens the task for the user IDs in Recipients.
        /// </summary>
        public DocResult Reopen(TaskReopenStream task)
        {
            if (StreamTools.IsStreamEmpty(task))
            {
                return DocResult.Empty;
            }
            CDocDataSet ds = StreamTools.ReadClientData(task);
            TaskReopen details = new TaskReopen();
            details.TaskID = ds.PrimaryDoc.DocID;
            details.Comment = task.Comment;
            details.RichComment = task.RichComment;
            details.ReopenForUsers = task.Recipients;
            return StreamTools.CreateResult(ReopenTasks(task.AccoutID, new CDocDataSet[] { ds }, new TaskReopen[] { details }));
        }

        /// <summary>
        /// Packs the completion headers into a TaskComplete, where action selects complete, freeze
        /// or cancel.
        /// </summary>
        private TaskComplete CreateDetails(string comment, string richComment, DateTime dateComplete, bool moveToRecycle, CompleteActionEnum action)
        {
            TaskComplete details = new TaskComplete();
            details.Comment = comment;
            details.RichComment = richComment;
            details.DateComplete = dateComplete;
            details.MoveToRecycle = moveToRecycle;
            details.CompleteAction = action;
            return details;
        }
    }
}
