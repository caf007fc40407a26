/*
 * Exposes task operations as an ASMX SOAP service built on DocAPI. Each web method checks the
 * session for the given account first and then hands the work to GlobalSettings.Logic.TaskLogic,
 * returning the resulting DocDataSet or, for the batch methods, arrays of client data sets.
 * Overloads that share a C# name get distinct SOAP operation names through MessageName, and the
 * shorter overload passes null for the optional argument to the longer one. The batch methods in
 * the caching region also catch every exception and pass it to HandleAPIException; if that call
 * returns instead of throwing, the client receives null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Web;
using System.Web.Services;
using SelraNia.Common.Config;
using SelraNia.Common.Types;
using SelraNia.Common.DataSets;
using SelraNia.Common.Entities;
using SelraNia.Server.Logic;
using SelraNia.Server.Data;
using SelraNia.Common.Logging;
using SelraNia.Common.ClientDataSets;

namespace SelraNia.Server.WebApp
{
    [WebService(Namespace = "http://selrania.com/webservices/")]
    [System.ComponentModel.ToolboxItem(false)]
    public class TaskAPI : DocAPI
    {
        /// <summary>
        /// ASMX cannot publish two operations with the same name, so each CreateTask overload gets
        /// its own MessageName.
        /// </summary>
        [WebMethod(MessageName="CreateTask_NoCustomFieldValues")]
        public DocDataSet CreateTask(long accountID, TaskDetails details)
        {
            // Passing null for the custom fields keeps one code path, and the session check then
            // runs only once, inside the longer overload.
            return CreateTask(accountID,details, null);
        }


        [WebMethod(MessageName = "CreateTask_WithCustomFieldValues")]
        public DocDataSet CreateTask(long accountID, TaskDetails details, CustomFieldStruct[] customFields)
        {
            // The session must be validated before the logic layer is reached, so an invalid
            // account never starts a task creation.
            ValidateSession(accountID);
            HashSet<long> affectedUsers;
            // The affected-users set produced by the logic layer is not used here; only the Data
            // part of the result goes back to the caller.
            return GlobalSettings.Logic.TaskLogic.CreateTask(details, customFields, false, out affectedUsers, false, null, true, false).Data;
        }

        
        [Obsolete("Deprecated method.",true)]
        public DocDataSet DuplicateTask(long accountID, long taskID, bool copyAttachment,bool saveAsDraft)
        {
            ValidateSession(accountID);
            return GlobalSettings.Logic.TaskLogic.DuplicateTask(taskID,copyAttachment,saveAsDraft).Data;
        }

        
        [WebMethod]
        public DocDataSet UpdateUsers(long accountID,long taskID, long[] toRecipients, long[] ccRecipients)
        {
            ValidateSession(accountID);
            // The recipient arrays are passed by ref, so the logic layer may replace them. Those
            // replacements stay on the server, because only the returned data set reaches the
            // client.
            return GlobalSettings.Logic.TaskLogic.UpdateUsers(taskID, ref toRecipients, ref ccRecipients, true).Data;
        }

        
        [Obsolete("Deprecated method.",true)]
        public string SetPropertiesForNewTask(string sectionName, string propertyKey, object propertyValue)
        {
            return GlobalSettings.Logic.TaskLogic.SetPropertiesForNewTask(sectionName, propertyKey, propertyValue);
        }

        
          [WebMethod]
        public DocDataSet RejectTask(long accountID, long taskID, String comment, String richComment, SendMailEnum mailOptionsKeys)
        {
            ValidateSession(accountID);
            return GlobalSettings.Logic.TaskLogic.RejectTask(taskID,  comment,  richComment,  mailOptionsKeys).Data;
        }

        [WebMethod]
        public DocDataSet ReopenTask(
            long accountID, 
            long taskID,
            string comment,
            string richComment,
           SendMailEnum mailOptionsKeys,
           long[] reopenForUsers)
        {
            ValidateSession(accountID);
            // All caller arguments are forwarded unchanged, and the trailing argument is always
            // false for callers of this operation.
            return GlobalSettings.Logic.TaskLogic.ReopenTask(taskID,
                                                             comment,
                                                             richComment,
                                                             mailOptionsKeys,
                                                             reopenForUsers,
                                                             false).Data;
        }

        

        [WebMethod]
        public DocDataSet ForwardTask(long accountID, 
                                      long taskID, 
                                      String comment, 
                                      String richComment, 
                                      long[] newRecipients, 
                                      SendMailEnum mailOptionsKeys,
                                      bool addCurrentOwnerToCC)
        {
            ValidateSession(accountID);
            // The flag for keeping the current owner as CC is passed straight through, so that
            // choice is made by the client.
            return GlobalSettings.Logic.TaskLogic.ForwardTask(taskID,comment,richComment,newRecipients,mailOptionsKeys,addCurrentOwnerToCC).Data;
        }

       

        [Obsolete("Deprecated method.",true)]
        public DocDataSet ChangeTaskCreator(
            long accountID, 
            long taskID, 
            long from, 
            long parentID)
        {

            ValidateSession(accountID);
            return GlobalSettings.Logic.TaskLogic.ChangeTaskCreator(taskID, from, parentID).Data;
        }

        [WebMethod]
        public DocDataSet CompleteTask(
            long accountID, 
            long[] taskIDs, 
            TaskComplete[] taskComplete)
        {
            // Unlike the other methods here, this one passes a second argument, true, to
            // ValidateSession.
            ValidateSession(accountID, true);
            // CompleteTask returns one result per completed document, and MergeList combines them
            // into a single DocDataSet so the SOAP response has one shape whatever the number of
            // task IDs.
            return Entity.MergeList<DocDataSet, Doc>(GlobalSettings.Logic.TaskLogic.CompleteTask(taskIDs, taskComplete, false));
        }

        [WebMethod(MessageName ="SetTaskDetails_NoCustomFieldValues")]
        public DocDataSet SetTaskDetails(long accountID, long taskID, TaskDetails taskDetails)
        {
            // Null custom fields route this call through the full overload, which performs the
            // session check.
            return SetTaskDetails(accountID,taskID,taskDetails,null);
        }

        [WebMethod(MessageName = "SetTaskDetails_WithCustomFieldValues")]
        public DocDataSet SetTaskDetails(long accountID, 
                                        long taskID, 
                                        TaskDetails taskDetails,
                                        CustomFieldStruct[] customFields)
        {
        
            ValidateSession(accountID);
            return GlobalSettings.Logic.TaskLogic.SetTaskDetails(taskID, taskDetails,customFields).Data;
        }

        
        [Obsolete("Deprecated method.",true)]
        public DocDataSet SetReminderForMe(long accountID, long taskID, DateTime date)
        {
        
            ValidateSession(accountID);
            return GlobalSettings.Logic.TaskLogic.SetReminderForMe(taskID, date).Data;
        }

        [Obsolete("Deprecated method.", true)]
        public DocDataSet SetReminderForRecipients(long accountID, long taskID, DateTime date)
        {

            ValidateSession(accountID);
            return GlobalSettings.Logic.TaskLogic.SetReminderForRecipients(taskID,date).Data;

        }

        [Obsolete("Deprecated method.", true)]
        public DocDataSet AddToRecipients(long accountID, long taskID, long[] toRecipients)
            {
            return AddUsers(accountID, taskID, toRecipients, DocRightsEnum.To);
            }

        [Obsolete("Deprecated method.", true)]
        public DocDataSet RemoveToRecipients(long accountID, long taskID, long[] toRecipients)
            {
            return RemoveUsers(accountID, taskID, toRecipients, DocRightsEnum.To);
            }

        [Obsolete("Deprecated method.", true)]
        public DocDataSet AddCCRecipients(long accountID, long taskID, long[] ccRecipients)
        {
            return AddUsers(accountID,taskID,ccRecipients,DocRightsEnum.CC);
        }

        [Obsolete("Deprecated method.", true)]
        public DocDataSet RemoveCCRecipients(long accountID, long taskID, long[] ccRecipients)
        {
            return RemoveUsers(accountID, taskID, ccRecipients, DocRightsEnum.CC);
        }

        [Obsolete("Deprecated method.", true)]
        public DocDataSet SetTaskOptions(long accountID, long taskID, TaskOptionsData options)
        {
            ValidateSession(accountID);
            return GlobalSettings.Logic.TaskLogic.SetTaskOptions(taskID, options).Data;
        }



        #region Caching methods

        /// <summary>
        /// EnableSession gives these batch methods access to ASP.NET session state, which the
        /// single-task methods above do not request.
        /// </summary>
        [WebMethod(EnableSession=true)]
        public CDocDataSet[] CompleteTasks(long accountID, CDocDataSet[] tasks, TaskComplete[] completeParams)
        {
            /// SECURITY RISK - DET ER MED VILJE DET TJEKKES OPTIONAL.
            ValidateSession(accountID);

            try
            {
                // The account ID is passed to the logic layer as well as to the session check, so
                // the batch runs in that account's name.
                return GlobalSettings.Logic.TaskLogic.CompleteTasks(accountID, tasks, completeParams);
            }
            catch (Exception e)
            {
                // Any failure in the batch is reported through HandleAPIException, tagged with
                // this operation's path.
                HandleAPIException(e, "TaskAPI.asmx/CompleteTasks");
            }

            // This line is reached only when HandleAPIException returns, so the client then sees
            // null rather than a partial result.
            return null;

        }

        [WebMethod(EnableSession=true)]
        public CDocDataSet[] ForwardTasks(long accountID, CDocDataSet[] tasks, TaskForward[] forwardParams)
        {

            /// SECURITY RISK - DET ER MED VILJE DET TJEKKES OPTIONAL.
            ValidateSession(accountID);
            try
            {
                // Forwarding follows the same pattern as completion: client data sets go in with
                // one parameter set each, and updated client data sets come back.
                return GlobalSettings.Logic.TaskLogic.ForwardTasks(accountID, tasks, forwardParams);
            }
            catch (Exception e)
            {
                HandleAPIException(e, "TaskAPI.asmx/ForwardTasks");
            }

            return null;
        }

        [WebMethod(EnableSession = true)]
        public CDocDataSet[] RejectTasks(long accountID, CDocDataSet[] tasks, TaskReject[] rejectParams)
        {

            /// SECURITY RISK - DET ER MED VILJE DET TJEKKES OPTIONAL.
            ValidateSession(accountID);
            try
            {
                // Rejection goes through the same wrapper; on an exception, the value after the
                // catch block is returned instead.
                return GlobalSettings.Logic.TaskLogic.RejectTasks(accountID, tasks, rejectParams);
            }
            catch (Exception e)
            {
                HandleAPIException(e, "TaskAPI.asmx/RejectTasks");
            }

            return null;
        }

        [WebMethod(EnableSession = true)]
        public CDocDataSet[] ReopenTasks(long accountID, TaskReopen[] reopenParams)
        {
            /// SECURITY RISK - DET ER MED VILJE DET TJEKKES OPTIONAL.
            ValidateSession(accountID);
            // The result starts as null, so a handled exception leaves null as the reply.
            CDocDataSet[] res = null;
            try
            {
                // Null is passed in place of client data sets, so this variant reopens by
                // parameters only. The ReopenAndUpdateTasks overload sends the client's copies
                // along as well.
                res = GlobalSettings.Logic.TaskLogic.ReopenTasks(accountID, null, reopenParams);
            }
            catch (Exception e)
            {
                HandleAPIException(e, "TaskAPI.asmx/ReopenTasks");
            }

            return res;
        }

        /// <summary>
        /// MessageName separates this overload from the plain ReopenTasks operation on the SOAP
        /// side.
        /// </summary>
        [WebMethod(EnableSession = true,MessageName="ReopenAndUpdateTasks")]
        public CDocDataSet[] ReopenTasks(long accountID,CDocDataSet[] tasks, TaskReopen[] reopenParams)
        {
            /// SECURITY RISK - DET ER MED VILJE DET TJEKKES OPTIONAL.
            ValidateSession(accountID);
            CDocDataSet[] res = null;
            try
            {
                // Here the client's own task data sets go to the logic layer along with the reopen
                // parameters.
                res = GlobalSettings.Logic.TaskLogic.ReopenTasks(accountID, tasks, reopenParams);
            }
            catch (Exception e)
            {
                HandleAPIException(e, "TaskAPI.asmx/ReopenTasks");
            }

            return res;
        }
        
        #endregion
    }
}
