using System;
using System.Linq;
using Selriren.Zalvinia.Device.Server.Properties;
using Selriren.Zalvinia.TachoDataService.DataModel;
using Selriren.Base.Server;
using System.ServiceModel;
using System.Data.Entity;
using System.Runtime.Serialization;

namespace Selriren.Zalvinia.Device.Server
{
    [DataContract]
    public class DeviceResult {
        [DataMember]
        public bool Result { get; set; }
        [DataMember]
        public string Reason { get; set; }
    }

    public class DeviceDataTreater:IDisposable
    {
        private readonly Service _server;
        public DeviceDataTreater(Service server)
        {
            _server = server;
        }

        /// <summary>
        /// Выполняет освобождение или сброс неуправляемых ресурсов.
        /// </summary>
        public void Dispose()
        {
           
        }

        /// <summary>
        /// Удаление в БД устройства Tacho ЦУМ.
        /// </summary>
        /// <param name="deviceId">ИД удаляемого устройства Tacho ЦУМ</param>
        /// <returns>Результат, "истина" - операция выполнена успешно, "ложь"- неудача</returns>
        public bool DeleteDevice(int deviceId)
        {
            if (OperationContext.Current.ServiceSecurityContext.PrimaryIdentity.Name == "demo")
                return false;
            using (TachoDataEntities tachoEntities = new TachoDataEntities(_server))
            {
                var device = tachoEntities.DeviceSet.Find(deviceId);
                if (device == null)
                    return false;
                foreach (var dd in tachoEntities.DeviceDatas.Where(dd=>dd.DeviceDeviceId==deviceId))
                    tachoEntities.DeviceDatas.Remove(dd);
                foreach (var data in device.Activity_Data.ToList())
                    tachoEntities.Activity_Data.Remove(data);
                foreach (var data in device.Event_Data.ToList())
                    tachoEntities.Event_Data.Remove(data);
                device.Event_Data.Clear();
                device.Activity_Data.Clear();
                device.Enterprise.Clear();
                tachoEntities.DeviceSet.Remove(device);
                tachoEntities.SaveChanges();
                return true;
            }
        }

        /// <summary>
        /// Обновление в БД всех полей устройства DeviceSet по его ID.
        /// Обновляет поля DeviceNumber, Description, DeviceTypeId, OwnerTelephone, DeviceOwnerEmail, LoadingDate, Id
        /// а также права организаций на устройство.
        /// </summary>
        /// <param name="deviceId">ИД устройства Tacho</param>
        /// <param name="deviceNumber">Номер устройства Tacho</param>
        /// <param name="deviceDescription">Описание устройства Tacho</param>
        /// <param name="deviceTypeId">Статус устройства, пока не используется</param>
        /// <param name="addEnterpriseRight">ИД организации, которой разрешен просмотр данных с устройства Tacho</param>
        /// <param name="removeEnterpriseRight">ИД организации, которую надо исключить из разрешенных организаций</param>
        /// <param name="ownerTelephone">Телефон владельца устройства Tacho (организации)</param>
        /// <param name="ownerEmail">Email владельца устройства Tacho (организации)</param>
        /// <param name="loadingDate">дата зарегистрироания устройства Tacho в БД</param>
        /// <returns>Возвращает результат выполнения запроса, "истина" - операция выполнена успешно, "ложь"- неудача</returns>
        public DeviceResult UpdateDevice(int deviceId, string deviceNumber, string deviceDescription,int deviceTypeId,
            int? addEnterpriseRight, int? removeEnterpriseRight, string ownerTelephone,
            string ownerEmail,DateTime? loadingDate, string id)
        {
            if (OperationContext.Current.ServiceSecurityContext.PrimaryIdentity.Name == "demo")
                return new DeviceResult {Reason = Resources.OperationNotAvailableForDemo, Result = false};
            using (TachoDataEntities tachoEntities = new TachoDataEntities(_server))
            {
                var device = tachoEntities.DeviceSet.Find(deviceId);
                if (device == null)
                    return new DeviceResult {Reason = Resources.DeviceNotFound, Result = false};

                var existedDevice = tachoEntities.DeviceSet.FirstOrDefault(c => c.DeviceNumber == deviceNumber);
                if (existedDevice != null && device.DeviceId != existedDevice.DeviceId)
                    return new DeviceResult { Reason = Resources.CardExits, Result = false };

                device.DeviceNumber=deviceNumber;
                device.Description = deviceDescription;
                device.DeviceTypeId=deviceTypeId;
                device.DeviceOwnerTelephone=ownerTelephone;
                device.DeviceOwnerEmail=ownerEmail;
                device.LoadingDate = loadingDate;
                device.Id = id;

                if (removeEnterpriseRight != null && device.Enterprise.Any(op => op.EnterpriseId == removeEnterpriseRight.Value))
                {
                    var enterprise = tachoEntities.Enterprise.FirstOrDefault(op => op.EnterpriseId == removeEnterpriseRight);
                    if (enterprise != null)
                        device.Enterprise.Remove(enterprise);
                    device.Enterprise.Clear();
                }
                if (addEnterpriseRight != null && device.Enterprise.All(op => op.EnterpriseId != addEnterpriseRight.Value))
                {
                    device.Enterprise.Clear();
                    var enterprise = tachoEntities.Enterprise.FirstOrDefault(op => op.EnterpriseId == addEnterpriseRight);
                    if (enterprise != null)
                        device.Enterprise.Add(enterprise);
                }
                tachoEntities.SaveChanges();
                return new DeviceResult {Result = true, Reason = "Данные обновлены"};
            }
        }

        /// <summary>
        /// Добавление в БД устройства Tacho ЦУМ(12282). Операция проводится администратором или дилером системы
        /// Заполняет свойства DeviceSet новыми значениями для параметров типа EnterpriseId, DeviceNumber, DeviceInfo. Указанная организация является хозяином карты.
        /// Если карта с таким номером в базе ЕСТЬ , то:
        /// если карта при этом "не бесхозная", то операция не выполняется, проверить
        /// "бесхозность" нужно при регистрации карты, иначе ЛОЖЬ, и карту и данные операцию менять и перегружать в карту нельзя.
        /// если же "бесхозная", то ей присваивается заявленного в DeviceInfo.EnterpriseId хозяина.
        /// </summary>
        /// <param name="enterpriseId">ИД организации, которая заявлена как хозяин данной карты, после проверки данных  сервера или работника ее добавившего</param>
        /// <param name="deviceNumber">Номер устройства Tacho ЦУМ, она должна быть прочитана устройством</param>
        /// <param name="deviceDescription">Примечание к устройству Tacho ЦУМ</param>
        /// <param name="deviceTypeId">Статус устройства, указывающий "рабочий","архивный", пока не используется"</param>
        /// <param name="ownerTelephone">телефон владельца устройства Tacho</param>
        /// <param name="ownerEmail">эл. почта владельца устройства Tacho (организации)</param>
        /// <param name="loadingDate">заявленная дата загрузки устройства Tacho</param>
        /// <returns></returns>
        public DeviceResult AddDevice(string deviceNumber, string deviceDescription, int deviceTypeId, string ownerTelephone, string ownerEmail,
            DateTime? loadingDate, int? enterpriseId, string id)
        {
            if (OperationContext.Current.ServiceSecurityContext.PrimaryIdentity.Name == "demo")
                return new DeviceResult { Reason = Resources.OperationNotAvailableForDemo, Result = false };
            using (TachoDataEntities tachoEntities = new TachoDataEntities(_server))
            {
                var operatorSet =
                    tachoEntities.OperatorSet.FirstOrDefault(
                        o => o.Login == OperationContext.Current.ServiceSecurityContext.PrimaryIdentity.Name);
                var existedDevice = tachoEntities.DeviceSet.FirstOrDefault(c => c.DeviceNumber == deviceNumber);
                if (existedDevice != null)
                {
                    if (existedDevice.Enterprise.Count == 0)
                    {
                        if (operatorSet !=null)
                        {
                            if (enterpriseId == null)
                            {
                                foreach (var enterprise in operatorSet.Enterprise)
                                {
                                    existedDevice.Enterprise.Add(enterprise);
                                    break;
                                }   
                            }
                            else
                            {
                                var enterprise = tachoEntities.Enterprise.Find(enterpriseId.Value);
                                if (enterprise != null)
                                    existedDevice.Enterprise.Add(enterprise);
                            }
                            tachoEntities.SaveChanges();
                            return new DeviceResult { Result = true, Reason = Resources.CardExistsGivenRight };
                        }
                    }
                    else
                    {
                        if (operatorSet != null && operatorSet.Enterprise.Intersect(existedDevice.Enterprise).Count() != 0)
                            return new DeviceResult {Result = false, Reason = Resources.CardExits};
                    }
                    return new DeviceResult { Result = false, Reason =
                        string.Format("Устройство уже есть в БД. У Вашей организации отсутствуют права.{0}Обратитесь к администратору системы.",
                       Environment.NewLine) };
                }

                var deviceSet = tachoEntities.DeviceSet.Create();
                deviceSet.DeviceNumber = deviceNumber;
                deviceSet.Description = deviceDescription;
                deviceSet.DeviceTypeId = deviceTypeId;
                deviceSet.DeviceOwnerTelephone=ownerTelephone;
                deviceSet.DeviceOwnerEmail=ownerEmail;
                deviceSet.LoadingDate = loadingDate;
                deviceSet.Id = id;
                if (operatorSet != null && !enterpriseId.HasValue)
                {
                    foreach (var enterprise in operatorSet.Enterprise)
                    {
                        deviceSet.Enterprise.Add(enterprise);
                        break;
                    }
                }
                else if (enterpriseId.HasValue)
                {
                    var enterprise = tachoEntities.Enterprise.Find(enterpriseId.Value);
                    if (enterprise != null)
                        deviceSet.Enterprise.Add(enterprise);
                }    
                tachoEntities.DeviceSet.Add(deviceSet); 
                tachoEntities.SaveChanges();
                return new DeviceResult {Result = true, Reason = "Устройство добавлено в БД"};
            }
        }

        /// <summary>
        /// Создает запись о новом типе устройстве Telematics, операция выполняется администратором или дилером
        /// </summary>
        /// <param name="name">имя типа, оно уникально</param>
        /// <param name="description">описание назначения значения статуса устройства</param>
        public void AddDeviceType(string name, string description)
        {
            if (OperationContext.Current.ServiceSecurityContext.PrimaryIdentity.Name == "demo")
                return;
            using (TachoDataEntities tachoEntities = new TachoDataEntities(_server))
            {
                var deviceType = tachoEntities.DeviceType.Create();
                deviceType.Name = name;
                deviceType.Description = description;
                tachoEntities.DeviceType.Add(deviceType);
                tachoEntities.SaveChanges();
            }
        }

        /// <summary>
        /// Обновляет запись о типе устройства Telematics по его ID, операция выполняется администратором или дилером
        /// </summary>
        /// <param name="deviceTypeId"></param>
        /// <param name="name"></param>
        /// <param name="description"></param>
        public void UpdateDeviceType(int deviceTypeId, string name, string description)
        {
            if (OperationContext.Current.ServiceSecurityContext.PrimaryIdentity.Name == "demo")
                return;
            using (TachoDataEntities tachoEntities = new TachoDataEntities(_server))
            {
                var deviceType = tachoEntities.DeviceType.Find(deviceTypeId);
                if (deviceType == null)
                    return;
                deviceType.Name = name;
                deviceType.Description = description;
                tachoEntities.SaveChanges();
            }
        }

        /// <summary>
        /// удаляает запись о типе устройства Telematics, операция выполняется администратором или дилером
        /// </summary>
        /// <param name="deviceTypeId"></param>
        public bool DeleteDeviceType(int deviceTypeId)
        {
            if (OperationContext.Current.ServiceSecurityContext.PrimaryIdentity.Name == "demo")
                return false;
            using (TachoDataEntities tachoEntities = new TachoDataEntities(_server))
            {
                var deviceType = tachoEntities.DeviceType.Find(deviceTypeId);
                if (deviceType == null)
                    return false;
                tachoEntities.DeviceType.Remove(deviceType);
                tachoEntities.SaveChanges();
            }
            return true;
        }
    }
}
