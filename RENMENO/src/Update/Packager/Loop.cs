/*
 * Models a <loop> element read from XML, with count and delay attributes and one fwchk child.
 * CheckIsValid rejects missing or negative attributes and a missing firmware check, then delegates
 * to that check. CreateModules emits a loop start module, the firmware check's modules, an
 * optional pause and a loop end module carrying the same label as the start.
 */
namespace RENMENO.Update.Packager
{
	using System;
	using System.Xml;
	using System.Xml.Serialization;
	using System.Collections.Generic;

	/// <summary>Loop element
	/// </summary>
	public class Loop : UpdateElement
	{
		private int _count;
		private int _delay;
		private FwChk _fwCheck;

        /// <summary>Property: count attribute
        /// </summary>
        [XmlAttribute("count")]
		public Int32 Count
		{
			get { return _count; }
			set { _count = value; }
		}

        /// <summary>Property: delay attribute
        /// </summary>
        [XmlAttribute("delay")]
		public Int32 Delay
		{
			get { return _delay; }
			set { _delay = value; }
		}

        /// <summary>Property: firmware check element
        /// </summary>
        [XmlElement(ElementName = "fwchk")]
		public FwChk FwCheck
		{
			get { return _fwCheck; }
			set { _fwCheck = value; }
		}

        /// \brief Constructor
        public Loop()
        {
            // int.MinValue marks an attribute the XML did not supply, because the serializer sets
            // only the properties that appear. CheckIsValid tests for exactly this value.
            FwCheck = null;
            Delay = int.MinValue;
            Count = int.MinValue;
        }


        /// \brief Public method: check update element
        /// \param[out] errorElement element with error
        /// \return see defines
        public override int CheckIsValid(ref UpdateElement errorElement)
		{
            // This is set before any check, so every early return points the caller at this
            // element. The nested check below receives the same reference and may replace it.
            errorElement = this;

            if ((Count == int.MinValue)
            || (Delay == int.MinValue))
            {
                return (int)ErrCodes.NumberOfArgs;
            }

            // Zero passes for both attributes. A zero count goes into the loop end module
            // unchanged, and a zero delay means no pause module is created.
            if ((Count < 0) 
            || (Delay < 0))
            {
                return (int)ErrCodes.Boundary;
            }

            if (FwCheck == null)
            {
                return (int)ErrCodes.ElementCount;
            }
            
            DebugMessageCw((int)ErrCodes.Ok);

            // Only negative codes count as failures, so a non-negative result from the firmware
            // check is still reported as Ok.
            int errorCode = FwCheck.CheckIsValid(ref errorElement);
            if (errorCode < (int)ErrCodes.Ok) { return errorCode; }

			return (int)ErrCodes.Ok;
		}

        /// \brief Public method: Get error message
        /// \parm[in] errorCode Error Code
        /// \parm[out] errorMessage Full error message text with parameters
        public override void GetErrorMessage(int errorCode, out string errorMessage)
        {
            string errorText;
            // When the code has no known text the message is empty; otherwise it reads like
            // "<loop>:text count:3 delay:10".
            if (UpdateElement.GetErrorText(errorCode, out errorText))
            {
                try
                {
                    errorMessage = String.Format("<loop>:{0} count:{1} delay:{2}", errorText, Count, Delay);
                }
                catch (System.Exception)
                {
                    errorMessage = "";
                }
            }
            else
            {
                errorMessage = "";
            }
        }

        /// \brief Public method: Create modules of update element
        /// \param[out] updatePackageList
        /// \param[in] transactionElement Element of transaction
        public override int CreateModules( ref List<UpdatePackageModule> updatePackageList, UpdateElement transactionElement)
        {
			int errorCode = (int)ErrCodes.Ok;
			try
			{
				if (transactionElement == null)
				{
					return (int)ErrCodes.CreateModules;
				}

				// A transaction element of another type throws here, and the catch below turns
				// that into CreateModules.
				Transaction transaction = (Transaction)transactionElement;
				// The start and end modules receive the same label so the two modules of one loop
				// can be paired.
				uint pwd          = UpdatePackageModule.GenerateUniqueLabel();
				LoopStartModule loopStart  = new LoopStartModule(transaction.SusyIdNbr, pwd);
				updatePackageList.Add(loopStart);

                if (FwCheck != null)
                {
					errorCode = FwCheck.CreateModules(ref updatePackageList, transactionElement);
					// Returning here leaves the loop start module, and any modules FwCheck already
					// added, in the caller's list.
					if (errorCode < (int)ErrCodes.Ok) { return errorCode; }
                }

				if (Delay > 0)
				{
					PauseModule pause  = new PauseModule(transaction.SusyIdNbr, (uint)Delay);
					updatePackageList.Add(pause);
				}

				LoopEndModule loopEndEnd  = new LoopEndModule(transaction.SusyIdNbr, pwd, (uint)Count);
				updatePackageList.Add(loopEndEnd);

            }
			catch (System.Exception)
			{
				return (int)ErrCodes.CreateModules;
			}
			return errorCode;
        }
    }
}
