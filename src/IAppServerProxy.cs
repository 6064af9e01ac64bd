/*
 * Declares a COM-visible interface with a fixed Guid for the application calls that AppServerProxy
 * forwards to the remote service, apart from the AS_ provider calls; Set_Appserver must run before
 * any other member.
 */
using System;
using System.Runtime.InteropServices;

namespace KNmRcpfsBD
{
    [Guid("9085FBA3-0530-4562-B107-B5D17EC225AB")]
    [ComVisible(true)]
    public interface IAppServerProxy
    {
        void Set_Appserver(String valueA, String valueB);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
