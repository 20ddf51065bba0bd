/*
 * Holds an XML-serialized record of driver install attempts. Each call to SetIterationResult
 * appends an iteration holding one install result, numbered by its position, and State stores the
 * last iteration as a non-negative number.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Torritix.CommandUpdate.Utilities
{
	[XmlRoot("DriverInstallConfiguration")]
	public class DriverInstallConfigXML : XmlSerialized
	{
		public DriverInstallConfigXML()
		{
			Iterations = new IterationList();
			State = new State();
		}

		[XmlElement("Iterations")]
		public IterationList Iterations { get; set; }

		[XmlElement("State")]
		public State State { get; set; }

		public void SetIterationResult(DriverInstallResult result)
		{
			IterationInfo iterationInfo = new IterationInfo();
			iterationInfo.DriversInstallResult = result;
			// Attempt numbers start at 1 and follow the list length, so with two stored iterations
			// the new one becomes attempt 3.
			iterationInfo.Attempt = Iterations.Iteration.Count + 1;
			Iterations.Iteration.Add(iterationInfo);
		}
	}
	public class IterationList
	{
		[XmlElement("Iteration")]
		public List<IterationInfo> Iteration = new List<IterationInfo>();
	}
	public class IterationInfo
	{
		[XmlElement("DriverInstallResult")]
		public DriverInstallResult DriversInstallResult = new DriverInstallResult();

		internal IterationInfo()
		{
			Attempt = 0;
		}

		[XmlAttribute("attempt")]
		public int Attempt { get; set; }
	}
	/// <summary>
	/// Each counter is a byte, so its values range from 0 to 255.
	/// </summary>
	public class DriverInstallResult
	{
		public DriverInstallResult()
		{
			DriverInstallState = 0;
			FailedPackages = 0;
			CopiedPackages = 0;
			InstalledPackages = 0;
		}

		[XmlElement("installState")]
		public byte DriverInstallState { get; set; }

		[XmlElement("failedPackages")]
		public byte FailedPackages { get; set; }

		[XmlElement("copiedPackages")]
		public byte CopiedPackages { get; set; }

		[XmlElement("installedPackages")]
		public byte InstalledPackages { get; set; }
	}

	public class State
	{
		private int _lastIterationValue;

		[XmlAttribute("lastIteration")]
		public int LastIteration
		{
			get { return _lastIterationValue; }
			set
			{
				// Negative values clamp to zero, so -2 is stored as 0. XML deserialization also
				// goes through this setter, so the attribute stays non-negative either way.
				_lastIterationValue = value < 0 ? 0 : value;
			}
		}
	}
}
