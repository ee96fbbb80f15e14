/*
 * Runs request and reply exchanges for one numbered port of a gateway master. Each public
 * operation builds a frame with a request builder and passes it to the private Request overloads.
 * It then turns the outcome into a return value or an exception: no reply raises
 * ApplicationException with a timeout message, a non-success result byte raises
 * ApplicationException, and an ErrorBody reply raises IOLinkException. The private Request locks
 * per port instance and clears stale entries for the expected reply commands from the parent's
 * result table for this port. It then sends through the abstract byte-level Request that a
 * transport subclass implements, and polls that table until a reply appears or the time from
 * GWMasterBase.GetTimeout runs out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using IOLinkCore.Communications.Requests;
using IOLinkCore.Communications.Responses;

namespace IOLinkCore.Communications
{
    /// <summary>
    /// The GateWay port base class.
    /// </summary>
    public abstract class GWPortBase : IGWPort
    {
        /// <summary>
        /// Index written by the three BlockParameter methods, each with subindex 0 and a one-byte
        /// value taken from the three constants below.
        /// </summary>
        private const int IndexSystemCommand = 2;
        private const byte SystemCommandParameterDownloadStart = 3;
        private const byte SystemCommandParameterDownloadEnd = 4;
        private const byte SystemCommandParameterDownloadStore = 5;

        /// <summary>
        /// Transport hook: a subclass sends the finished frame bytes. Replies are not read through
        /// it; the private Request overload looks them up in the parent's result table instead.
        /// </summary>
        protected abstract void Request(byte[] data);

        /// <summary>
        /// Serializes exchanges on this port instance, so two calls cannot clear or take each
        /// other's replies for the same commands.
        /// </summary>
        private object lockObject = new object();

        /// <summary>
        /// the number of port
        /// </summary>
        public byte Num { get; set; }

        /// <summary>
        /// Parent GateWay master
        /// </summary>
        private GWMasterBase Parent { get; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="parent">parent GateWay master</param>
        /// <param name="num">the number of port</param>
        public GWPortBase(GWMasterBase parent, byte num)
        {
            // Parent supplies the result table that Request polls, indexed by Num.
            this.Parent = parent;
            this.Num = num;
        }

        /// <summary>
        /// Gets the master port mode.
        /// </summary>
        /// <returns>The master port mode.</returns>
        public virtual PortMode GetMode()
        {
            // A header-only frame; the wait is matched on the GETMODE command, whose reply
            // Response parses into a GetModeBody.
            byte[] data = GetModeRequest.Create(Num);

            Response response = this.Request(data, HeaderCommand.GETMODE);

            if (response == null)
            {
                throw new ApplicationException("Failed to GetMode. timeout");
            }

            // The cast relies on Response mapping GETMODE to GetModeBody; any other body type
            // would throw InvalidCastException here.
            var getModeBody = (GetModeBody) response.Body;
            if (getModeBody.Result != (byte) IOLinkResult.Success)
            {
               throw new ApplicationException($"Failed to GetMode. result is {getModeBody.Result}");
            }

            return new PortMode(getModeBody);
        }

        /// <summary>
        /// Configure the port.
        /// </summary>
        /// <param name="config">port config.</param>
        public virtual void SetPortConfig(PortConfig config)
        {
            // Both frames are built before anything is sent. The initialize frame uses the shared
            // InitializeInstance, whose input and output lengths are 0, and it goes out before the
            // caller's config.
            byte[] initializeData = SetPortConfigRequest.Create(PortConfig.InitializeInstance, Num, false);
            byte[] configureData = SetPortConfigRequest.Create(config, Num, false);

            // For the initialize step only a missing reply stops the sequence; its result byte is
            // not read.
            if (this.Request(initializeData, HeaderCommand.SETPORTCONFIG) == null)
            {
                throw new ApplicationException("Failed to SetPortConfig initialize. timeout");
            }

            Response response = this.Request(configureData, HeaderCommand.SETPORTCONFIG);
            if (response == null)
            {
                throw new ApplicationException("Failed to SetPortConfig configure. timeout");
            }

            // Only the configure reply's result byte decides success.
            var setPortConfigBody = (SetPortConfigBody) response.Body;
            if (setPortConfigBody.Result != (byte) IOLinkResult.Success)
            {
                throw new ApplicationException("Failed to SetPortConfig configure");
            }
        }

        /// <summary>
        /// Gets the port config.
        /// </summary>
        /// <returns>The port config.</returns>
        public virtual PortConfig GetPortConfig()
        {
            byte[] data = GetPortConfigRequest.Create(Num);

            Response response = this.Request(data, HeaderCommand.GETPORTCONFIG);

            if (response == null)
            {
                throw new ApplicationException("Failed to GetPortConfig. timeout");
            }

            var body = (GetPortConfigBody) response.Body;
            if (body.Result != (byte) IOLinkResult.Success)
            {
                throw new ApplicationException($"Failed to GetPortConfig. result is {body.Result}");
            }

            // PortConfig copies the body fields, including the serial number already cut at its
            // first zero byte.
            return new PortConfig(body);
        }

        /// <summary>
        /// Read data from the device.
        /// </summary>
        /// <param name="index">the index</param>
        /// <param name="subindex">the subindexe</param>
        /// <returns>the data</returns>
        public virtual byte[] Read(int index, int subindex)
        {
            byte[] data = ReadRequest.Create(index, subindex, Num);

            // Either the confirmation or the error reply ends the wait. Both are cleared before
            // sending, and on each poll the confirmation is checked first.
            Response response = this.Request(data, new List<HeaderCommand>
            {
                HeaderCommand.ALREADCON,
                HeaderCommand.ALREADERR
            });

            if (response == null)
            {
                throw new ApplicationException("Failed to Read. timeout");
            }

            // An error reply carries an ErrorBody, whose error and additional codes travel inside
            // the IOLinkException.
            if (response.Body is ErrorBody)
            {
                throw new IOLinkException((ErrorBody) response.Body, "Failed to Read");
            }

            // Data holds exactly as many bytes as the reply's length byte gives.
            return ((ReadBody) response.Body).Data;
        }

        /// <summary>
        /// Write 	data to the device.
        /// </summary>
        /// <param name="index">the index</param>
        /// <param name="subindex">the subindex</param>
        /// <param name="data">the data</param>
        public virtual void Write(int index, int subindex, byte[] data)
        {
            byte[] sendData = WriteRequest.Create(index, subindex, data, Num);

            // As with Read, either the confirmation or the error command ends the wait.
            Response response = this.Request(sendData, new List<HeaderCommand>
            {
                HeaderCommand.ALWRITECON,
                HeaderCommand.ALWRITEERR
            });

            if (response == null)
            {
                throw new ApplicationException("Failed to Write. timeout");
            }

            // A confirmation body is not inspected beyond not being an error.
            if (response.Body is ErrorBody)
            {
                throw new IOLinkException((ErrorBody) response.Body, "Failed to Write");
            }
        }

        /// <summary>
        /// Read the device inputs Process Data.
        /// </summary>
        /// <returns>The Process Data.</returns>
        public virtual byte[] ReadPDInputs()
        {
            byte[] data = ReadPDInputsRequest.Create(Num);

            Response response = this.Request(data, HeaderCommand.READPROCESSDATA);

            if (response == null)
            {
                throw new ApplicationException("Failed to ReadPDInputs. timeout");
            }
            var pdInputsBody = (ReadPDInputsBody) response.Body;

            // A PDValid byte other than 0 marks the data invalid, and null is returned instead of
            // data, so callers must handle null.
            if (pdInputsBody.PDValid != ReadPDInputsBody.InitPDValuid)
            {
                return null;
            }

            return pdInputsBody.Data;
        }

        /// <summary>
        /// Read the master port Process Data.
        /// </summary>
        /// <returns>The Process Data</returns>
        public virtual byte[] ReadPDOutputs()
        {
            byte[] data = ReadPDOutputsRequest.Create(Num);

            Response response = this.Request(data, HeaderCommand.READPROCESSDATAOUTPUTS);

            if (response == null)
            {
                throw new ApplicationException("Failed to ReadPDOutputs. timeout");
            }

            var pdOutputBody = (ReadPDOutputsBody) response.Body;

            // As for inputs, only PDValid 0 returns data. A reply body of one byte or less leaves
            // Data null and PDValid 0, so null is returned in that case too.
            if (pdOutputBody.PDValid != ReadPDOutputsBody.InitPDValid)
            {
                return null;
            }

            return pdOutputBody.Data;
        }

        /// <summary>
        /// Write the Process Data to the device.
        /// </summary>
        /// <param name="data">The Process Data.</param>
        /// <param name="isValid">PDValid</param>
        public void WritePDOutputs(byte[] data, bool isValid = true)
        {
            byte[] sendData = WritePDOutputsRequest.Create(data, isValid, Num);

            // Only a missing reply counts as failure; the reply body is not read.
            Response response = this.Request(sendData, HeaderCommand.WRITEPROCESSDATA);

            if (response == null)
            {
                throw new ApplicationException("Failed to WritePDOutputs. timeout");
            }
        }

        /// <summary>
        /// Start uploading from device to master
        /// </summary>
        public void DSDeviceToMaster()
        {
            // DSDeviceToMaster, DSMasterToDevice and DSClear differ only in the DSCommand value
            // sent and the method name in their messages. Each checks the result byte of the
            // DSCommandBody.
            byte[] requestData = DSCommandRequest.Create(DSCommand.UPLOAD, Num);

            Response response = this.Request(requestData, HeaderCommand.DS_COMMAND);

            if (response == null)
            {
                throw new ApplicationException("Failed to DSDeviceToMaster. timeout");
            }

            var responseBody = (DSCommandBody) response.Body;

            if (responseBody.Result != (byte) IOLinkResult.Success)
            {
                throw new ApplicationException($"Failed to DSDeviceToMaster. result is {responseBody.Result}");
            }
        }

        /// <summary>
        /// Start writing from master to device
        /// </summary>
        public void DSMasterToDevice()
        {
            byte[] requsetData = DSCommandRequest.Create(DSCommand.DOWNLOAD, Num);

            Response response = this.Request(requsetData, HeaderCommand.DS_COMMAND);

            if (response == null)
            {
                throw new ApplicationException("Failed to DSMasterToDevice. timeout");
            }

            var responseBody = (DSCommandBody) response.Body;

            if (responseBody.Result != (byte) IOLinkResult.Success)
            {
                throw new ApplicationException($"Failed to DSMasterToDevice. result is {responseBody.Result}");
            }
        }

        /// <summary>
        /// Clear the data storage
        /// </summary>
        public void DSClear()
        {
            byte[] requestData = DSCommandRequest.Create(DSCommand.CLEAR, Num);

            Response response = this.Request(requestData, HeaderCommand.DS_COMMAND);

            if (response == null)
            {
                throw new ApplicationException("Failed to DSClear. timeout");
            }

            var responseBody = (DSCommandBody) response.Body;

            if (responseBody.Result != (byte) IOLinkResult.Success)
            {
                throw new ApplicationException($"Failed to DSClear. result is {responseBody.Result}");
            }
        }

        /// <summary>
        /// Start the transfer of parameters.
        /// </summary>
        public void BlockParameterStart()
        {
            // Goes through Write, so a timeout or an error reply surfaces here the same way as for
            // any other write.
            this.Write(IndexSystemCommand, 0, new byte[] {SystemCommandParameterDownloadStart});
        }

        /// <summary>
        /// End the transfer of parameters.
        /// </summary>
        public void BlockParameterEnd()
        {
            this.Write(IndexSystemCommand, 0, new byte[] {SystemCommandParameterDownloadEnd});
        }

        /// <summary>
        /// Store the transfered parameters.
        /// </summary>
        public void BlockParameterStore()
        {
            this.Write(IndexSystemCommand, 0, new byte[] {SystemCommandParameterDownloadStore});
        }

        private Response Request(byte[] data, HeaderCommand expectedCommand)
        {
            // Single-command wrapper over the list overload.
            return this.Request(data, new List<HeaderCommand> {expectedCommand});
        }

        private Response Request(byte[] data, List<HeaderCommand> expectedCommands)
        {
            lock (this.lockObject)
            {
                try
                {
                    // Set by the waiting thread once the wait ends; the polling loop inside the
                    // task reads it to stop.
                    bool isTaskCanceld = false;
                    // Filled by the task through the closure; stays null if no reply arrives in
                    // time.
                    Response response = null;
                    var task = Task.Run(() =>
                    {
                        //Clear Result 
                        var results = this.Parent.Results[Num];
                        // Stale entries for these commands are removed before sending, so that an
                        // earlier late reply is not taken as the answer to this request.
                        lock (results)
                        {
                            expectedCommands.ForEach(expectedCommand => results.Remove(expectedCommand));
                        }

                        // Sends through the subclass transport; an exception here faults the task.
                        this.Request(data);

                        // Polls the results table every millisecond until a reply appears or
                        // the timeout sets the flag.
                        while (!isTaskCanceld)
                        {
                            lock (results)
                            {
                                foreach (HeaderCommand command in expectedCommands)
                                {
                                    if (results.ContainsKey(command))
                                    {
                                        response = results[command];
                                        // Taking the entry out leaves the table without it for the
                                        // next request on the same commands.
                                        results.Remove(command);
                                        return;
                                    }
                                }
                            }
                            System.Threading.Thread.Sleep(1);
                        }
                    });

                    // The timeout depends on the expected commands. Wait returns false on timeout
                    // instead of throwing, while a faulted task makes Wait throw
                    // AggregateException, which ends in the catch below.
                    task.Wait(GWMasterBase.GetTimeout(expectedCommands));
                    // Stops the polling loop after a timed-out wait; after a successful wait the
                    // task has already returned.
                    isTaskCanceld = true;
                    return response;
                }
                catch (Exception)
                {
                }

                // Every exception is swallowed here, so callers get the same null as for a timeout
                // and report a timeout message.
                return null;
            }
        }

    }
}
