/*
 * Records a firmware part's URI, the text after its last '/' as file name, and the Vid, Pid and Id
 * given; only the constructor sets _IsValid.
 */
using System;

namespace EvlaLinConfigurator.Library.IO
{
	public struct PackFirmwareInfo
	{
		public Boolean	_IsValid;
		public String	_PartUri;
		public String	_FileName;
		public Int32	_Vid;
		public Int32	_Pid;
		public String	_Id;
		
		public PackFirmwareInfo(String PartUri, Int32 Vid, Int32 Pid, String Id)
		{
			if (PartUri == null) {
				throw new Exception("PartUri");
			}
			
			_IsValid = true;
			
			String[] Terms = PartUri.Split(new char[] {'/'});
			_FileName = Terms[Terms.Length-1];
			_PartUri = PartUri;
			_Vid = Vid;
			_Pid = Pid;
			_Id = Id;
		}
	}
}
