namespace KNmRenovBD.ServiceReference {

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://valrevia", ConfigurationName="ServiceReference.IKNmRenovWCF", SessionMode=System.ServiceModel.SessionMode.Required)]
    public interface IKNmRenovWCF {

        [System.ServiceModel.OperationContractAttribute(Action="http://valrevia/IKNmRenovWCF/AS_ApplyUpdates", ReplyAction="http://valrevia/IKNmRenovWCF/AS_ApplyUpdatesResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);

        [System.ServiceModel.OperationContractAttribute(Action="http://valrevia/IKNmRenovWCF/AS_GetRecords", ReplyAction="http://valrevia/IKNmRenovWCF/AS_GetRecordsResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);

        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        [System.ServiceModel.OperationContractAttribute(Action="http://valrevia/IKNmRenovWCF/AS_DataRequest", ReplyAction="http://valrevia/IKNmRenovWCF/AS_DataRequestResponse")]
        object AS_DataRequest(string ProviderName, object[] Data);

        [System.ServiceModel.OperationContractAttribute(Action="http://valrevia/IKNmRenovWCF/AS_GetProviderNames", ReplyAction="http://valrevia/IKNmRenovWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();

        [System.ServiceModel.OperationContractAttribute(Action="http://valrevia/IKNmRenovWCF/AS_GetParams", ReplyAction="http://valrevia/IKNmRenovWCF/AS_GetParamsResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);

        [System.ServiceModel.OperationContractAttribute(Action="http://valrevia/IKNmRenovWCF/AS_RowRequest", ReplyAction="http://valrevia/IKNmRenovWCF/AS_RowRequestResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);

        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        [System.ServiceModel.OperationContractAttribute(Action="http://valrevia/IKNmRenovWCF/AS_Execute", ReplyAction="http://valrevia/IKNmRenovWCF/AS_ExecuteResponse")]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);

        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        [System.ServiceModel.OperationContractAttribute(Action="http://valrevia/IKNmRenovWCF/ProgramLogin", ReplyAction="http://valrevia/IKNmRenovWCF/ProgramLoginResponse")]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://valrevia/IKNmRenovWCF/Generic", ReplyAction="http://valrevia/IKNmRenovWCF/GenericResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://valrevia/IKNmRenovWCF/BuscarFechaServidor", ReplyAction="http://valrevia/IKNmRenovWCF/BuscarFechaServidorResponse")]
        System.DateTime BuscarFechaServidor();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://valrevia/IKNmRenovWCF/ActualizarSalidas", ReplyAction="http://valrevia/IKNmRenovWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://valrevia/IKNmRenovWCF/BuscarPathProgramaArreglo", ReplyAction="http://valrevia/IKNmRenovWCF/BuscarPathProgramaArregloResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);

        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        [System.ServiceModel.OperationContractAttribute(Action="http://valrevia/IKNmRenovWCF/GenerarRMT", ReplyAction="http://valrevia/IKNmRenovWCF/GenerarRMTResponse")]
        int GenerarRMT(object[] pDataIN);

        [System.ServiceModel.OperationContractAttribute(Action="http://valrevia/IKNmRenovWCF/AsignaEmpresa", ReplyAction="http://valrevia/IKNmRenovWCF/AsignaEmpresaResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);
        
        
        [System.ServiceModel.OperationContractAttribute(Action="http://valrevia/IKNmRenovWCF/EjecutarSQL", ReplyAction="http://valrevia/IKNmRenovWCF/EjecutarSQLResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
    }
}
