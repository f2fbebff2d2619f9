namespace KNmPrecrBD.ServiceReference
{
    using System;
    using System.CodeDom.Compiler;
    using System.ServiceModel;

    [GeneratedCode("System.ServiceModel", "4.0.0.0"), ServiceContract(Namespace="http://kactus", ConfigurationName="ServiceReference.IKNmPrecrWCF", SessionMode=SessionMode.Required)]
    public interface IKNmPrecrWCF
    {
        [OperationContract(Action="http://kactus/IKNmPrecrWCF/ActualizarSalidas", ReplyAction="http://kactus/IKNmPrecrWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);
        [OperationContract(Action="http://kactus/IKNmPrecrWCF/AS_ApplyUpdates", ReplyAction="http://kactus/IKNmPrecrWCF/AS_ApplyUpdatesResponse"), ServiceKnownType(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);
        [OperationContract(Action="http://kactus/IKNmPrecrWCF/AS_DataRequest", ReplyAction="http://kactus/IKNmPrecrWCF/AS_DataRequestResponse"), ServiceKnownType(typeof(object[]))]
        object AS_DataRequest(string ProviderName, object[] Data);
        [OperationContract(Action="http://kactus/IKNmPrecrWCF/AS_Execute", ReplyAction="http://kactus/IKNmPrecrWCF/AS_ExecuteResponse"), ServiceKnownType(typeof(object[]))]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);
        [OperationContract(Action="http://kactus/IKNmPrecrWCF/AS_GetParams", ReplyAction="http://kactus/IKNmPrecrWCF/AS_GetParamsResponse"), ServiceKnownType(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);
        [OperationContract(Action="http://kactus/IKNmPrecrWCF/AS_GetProviderNames", ReplyAction="http://kactus/IKNmPrecrWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();
        [OperationContract(Action="http://kactus/IKNmPrecrWCF/AS_GetRecords", ReplyAction="http://kactus/IKNmPrecrWCF/AS_GetRecordsResponse"), ServiceKnownType(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);
        [OperationContract(Action="http://kactus/IKNmPrecrWCF/AS_RowRequest", ReplyAction="http://kactus/IKNmPrecrWCF/AS_RowRequestResponse"), ServiceKnownType(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);
        [OperationContract(Action="http://kactus/IKNmPrecrWCF/AsignaEmpresa", ReplyAction="http://kactus/IKNmPrecrWCF/AsignaEmpresaResponse"), ServiceKnownType(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);
        [OperationContract(Action="http://kactus/IKNmPrecrWCF/BuscarFechaServidor", ReplyAction="http://kactus/IKNmPrecrWCF/BuscarFechaServidorResponse")]
        DateTime BuscarFechaServidor();
        [OperationContract(Action="http://kactus/IKNmPrecrWCF/BuscarPathProgramaArreglo", ReplyAction="http://kactus/IKNmPrecrWCF/BuscarPathProgramaArregloResponse"), ServiceKnownType(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);
        [OperationContract(Action="http://kactus/IKNmPrecrWCF/EjecutarSQL", ReplyAction="http://kactus/IKNmPrecrWCF/EjecutarSQLResponse"), ServiceKnownType(typeof(object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
        [OperationContract(Action="http://kactus/IKNmPrecrWCF/Generic", ReplyAction="http://kactus/IKNmPrecrWCF/GenericResponse"), ServiceKnownType(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);
        [OperationContract(Action="http://kactus/IKNmPrecrWCF/GenerarRMT", ReplyAction="http://kactus/IKNmPrecrWCF/GenerarRMTResponse"), ServiceKnownType(typeof(object[]))]
        int GenerarRMT(object[] pDataIN);
        [OperationContract(Action="http://kactus/IKNmPrecrWCF/ProgramLogin", ReplyAction="http://kactus/IKNmPrecrWCF/ProgramLoginResponse"), ServiceKnownType(typeof(object[]))]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);
    }
}
