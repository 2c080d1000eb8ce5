/*
 * Creates one ODB2 bound to this client on the first GetODB call and returns that same instance on
 * every later call.
 */
using RENMENO.Net.OdbCom;
using RENMENO.Net.IPC;

namespace RENMENO.Net.RemoteOdb2
{
    public class ODBClient : Client
	{
		protected ODB2 _odb;

        public ODBClient()
		{
		}
        
        public ODB2 GetODB()
		{ 
			if (_odb == null)
				_odb = new ODB2(this);

			return _odb;
		}
	}
}
