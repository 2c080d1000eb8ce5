/*
 * Lists the services by their loopback port numbers. A Transceiver listens for TCP and UDP on its
 * service's value and opens outgoing connections from the ports just above it.
 */
namespace nWebBoxIPC
{
/*
 * Port Directory
 * 	+-----+--------------+
 *  | Nr. | Service      |
 *  +-----+--------------+
 *  |     |              |
 *  | 100 | WebBoxMain   |
 *  |     |              |
 *  | 200 | ObjectDir    |
 *  |     |              |
 *  |300  | WebServer    |
 *  |     |              |
 *  |400  | RasManager   |
 *  +-----+--------------+
 */

public enum WebBoxService : ushort
{
	ServiceBase      = 30000,

	/// <summary>
	/// The services are 100 apart, so each service's client ports, its value plus 1 to 10, stay
	/// below the next service's port.
	/// </summary>
	WebBoxMain       = 30100,
	ObjectDir        = 30200,
	WebServer        = 30300,
	RasManager       = 30400,
	LoggingServ      = 30500,
	UpdateService    = 30600,
	UploadService    = 30700,
	PlantComm        = 30800
}

} /* namespace nWebBoxIPC */
