/*
 * Declares the COM-visible contract, under a fixed interface GUID, for the server connection,
 * login, generic calls, the server date, program path lookups, company assignment and SQL
 * execution that KNmRenov forwards to the remote service.
 */
using System;
using System.Runtime.InteropServices;

namespace KNmRenovBD
{
    [ComVisible(true), Guid("1B7B7212-CE3D-495E-A6C6-C97082A1E2FC")]
    public interface IKNmRenov
    {
        void Set_Appserver(string servidor, string puerto);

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
