/*
 * Groups recorded request and response traffic in memory, keyed by request bytes. AppendToLog
 * compares the incoming request against each stored MasterRequest with Utilities.ByteArrayCompare.
 * On the first match it appends the response and its delay to that entry; otherwise it creates a
 * new entry holding this one response. Nothing here writes the collected data out.
 */
using System.Collections.Generic;
using Common;

namespace LogFileHandlerSystem
{
    public class CommunicationLogger
    {
        #region Variables
        /// <summary>
        /// Grows only in AppendToLog, by one entry for each request that matches no earlier entry,
        /// in first-seen order.
        /// </summary>
        List<MasterRequest> mMasterRequests;
        #endregion

        #region Constructor
        public CommunicationLogger()
        {
            mMasterRequests = new List<MasterRequest>();
        }
        #endregion

        #region Methods
        public void AppendToLog(byte[] currentRequest, byte[] currentResponse, int responseDelay)
        {
            bool b_Assigned = false;
            foreach (MasterRequest tempMasterRequest in mMasterRequests)
            {
                if (Utilities.ByteArrayCompare(currentRequest, tempMasterRequest.Request))
                {
                    SlaveResponse tempSlaveResponse = new SlaveResponse();
                    tempSlaveResponse.Response = currentResponse;
                    tempSlaveResponse.ResponseDelayMs = responseDelay;
                    tempMasterRequest.SlaveResponses.Add(tempSlaveResponse);
                    b_Assigned = true;
                    // Stop at the first match so the response is added to one entry only.
                    break;
                }
            }

            // No entry matched, which includes an empty list, so the request starts a new entry.
            if (!b_Assigned)
            {
                //Create new SlaveResponse
                SlaveResponse tempSlaveResponse = new SlaveResponse();
                tempSlaveResponse.Response = currentResponse;
                tempSlaveResponse.ResponseDelayMs = responseDelay;

                MasterRequest tempMasterRequest = new MasterRequest();
                tempMasterRequest.Request = currentRequest;
                tempMasterRequest.SlaveResponses.Add(tempSlaveResponse);
                mMasterRequests.Add(tempMasterRequest);
            }
        }
        #endregion
    }

    public class MasterRequest
    {
        public byte[] Request;
        /// <summary>
        /// Responses in arrival order, each keeping its own delay.
        /// </summary>
        public List<SlaveResponse> SlaveResponses;

        public MasterRequest()
        {
            Request = new byte[0];
            SlaveResponses = new List<SlaveResponse>();
        }
    }

    public class SlaveResponse
    {
        public byte[] Response;
        public int ResponseDelayMs;

        public SlaveResponse()
        {
            Response = new byte[0];
        }
    }
}
