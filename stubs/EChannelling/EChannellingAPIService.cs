// Stand-in for the EChannelling doctor-appointment client: hospitals, specialisations, doctors and
// their sessions come from the small catalogue below; appointment numbers are reserved and bookings
// completed in memory. Results are BaseResponse envelopes (StatusCode and Data), as the callers
// read them; a failed booking carries a message.
using System.Collections.Concurrent;
using System.Net;
using ApplicationCore.Common;
using ApplicationCore.Common.Data;
using EChannelling.Helpers.Requests;
using EChannelling.Helpers.Responses;

namespace EChannelling
{
    public class EChannellingConfiguration
    {
    }

    public class EChannellingAPIService
    {
        private record Doctor(string DocNo, string Name, string SpecID, string HosId, string StartTime, double DocFee, double HosFee, int MaxPatient);

        private static readonly Dictionary<string, string> _hospitals = new() { ["H001"] = "Central Hospital", ["H002"] = "Lake Side Medical Centre" };
        private static readonly Dictionary<string, string> _specializations = new() { ["S01"] = "Cardiologist", ["S02"] = "Paediatrician" };
        private static readonly Doctor[] _doctors =
        {
            new("D1001", "Dr. A. Perera", "S01", "H001", "17:00", 2500, 750, 30),
            new("D1002", "Dr. B. Silva", "S02", "H001", "09:00", 2000, 600, 25),
            new("D1003", "Dr. C. Fernando", "S01", "H002", "18:30", 3000, 900, 20),
        };
        private const int AppTimeInterval = 10;

        private static readonly ConcurrentDictionary<string, bool> _tokens = new();
        private static readonly ConcurrentDictionary<string, int> _numbers = new();
        private static readonly ConcurrentDictionary<string, (ECGetNextAppointmentRequest Session, int Number, bool Booked)> _reservations = new();

        public string GetToken()
        {
            string token = Guid.NewGuid().ToString("N");
            _tokens[token] = true;
            return token;
        }

        public BaseResponse GetSpecializations(string token)
            => Answer(token, () => new ECSuccessGetSpecializationData { specialityMap = _specializations });

        public BaseResponse GetHospitals(string token)
            => Answer(token, () => new ECSuccessGetHospitalData { hosMap = _hospitals });

        public BaseResponse GetDoctorList(string token, ECGetDoctorListRequest request)
            => Answer(token, () => new ECSucessDoctorListData
            {
                resultMap = Find(request.hosID, request.specID, null)
                    .Where(d => string.IsNullOrEmpty(request.name) || d.Name.Contains(request.name, StringComparison.OrdinalIgnoreCase))
                    .ToDictionary(d => d.DocNo, d => new ECSucessDoctorListData.DocData
                    {
                        docNo = d.DocNo, docName = d.Name, specID = d.SpecID, specName = _specializations[d.SpecID], hosId = d.HosId, hosName = _hospitals[d.HosId]
                    })
            });

        /// <summary>
        /// The doctors' sessions on each of the next seven days.
        /// </summary>
        public BaseResponse GetSessionsList(string token, ECGetSessionListRequest request)
            => Answer(token, () => new ECSuccessSessionData
            {
                result = Find(request.hosID, request.specID, request.docNo)
                    .SelectMany(d => Enumerable.Range(1, 7).Select(i => (Doctor: d, Day: DateTime.Today.AddDays(i))))
                    .Select(s => (s.Doctor, s.Day, Date: s.Day.ToString("dd-MM-yyyy")))
                    .Select(s => (s.Doctor, s.Day, s.Date, Booked: _numbers.GetValueOrDefault(Key(s.Doctor.HosId, s.Doctor.DocNo, s.Date, s.Doctor.StartTime))))
                    .ToDictionary(s => $"{s.Doctor.DocNo}-{s.Doctor.HosId}-{s.Day:yyyyMMdd}", s => new ECSuccessSessionData.SessionData
                    {
                        appTimeInterval = AppTimeInterval,
                        hosFee = s.Doctor.HosFee,
                        docFee = s.Doctor.DocFee,
                        amount = s.Doctor.HosFee + s.Doctor.DocFee,
                        docName = s.Doctor.Name,
                        docNo = s.Doctor.DocNo,
                        hosId = s.Doctor.HosId,
                        hosName = _hospitals[s.Doctor.HosId],
                        specID = s.Doctor.SpecID,
                        startTime = s.Doctor.StartTime,
                        maxPatient = s.Doctor.MaxPatient,
                        nextNo = s.Booked + 1,
                        activePatient = s.Booked.ToString(),
                        appDate = s.Date,
                        appDay = s.Day.DayOfWeek.ToString(),
                        remarks = ""
                    })
            });

        /// <summary>
        /// Reserves the next number of a session and answers it with the reference that
        /// CompleteBooking takes.
        /// </summary>
        public BaseResponse NextAppointmnetNumber(string token, ECGetNextAppointmentRequest request)
        {
            var doctor = Find(request.hosID, null, request.docNo).FirstOrDefault();
            if (!Known(token) || doctor == null)
                return doctor == null ? Fail("No such session") : Answer(token, null);
            int number = _numbers.AddOrUpdate(Key(request.hosID, request.docNo, request.date, request.time), 1, (_, n) => n + 1);
            if (number > doctor.MaxPatient)
                return Fail("The session is full");
            string reference = "ECR" + Guid.NewGuid().ToString("N")[..10];
            _reservations[reference] = (request, number, false);
            return Answer(token, () => new ECSuccessAppointmentData
            {
                resultMap = new { reference, appointmentNo = number, request.hosID, request.docNo, request.date, request.time }
            });
        }

        public BaseResponse GetCurrentAppointment(string token, ECGetCurrentAppointmentRequest request)
        {
            var doctor = Find(request.hosID, null, request.docNo).FirstOrDefault();
            if (doctor == null)
                return Fail("No such session");
            return Answer(token, () => new ECSuccessCurrentAppointmentData
            {
                resultMap = new ECSuccessCurrentAppointmentData.ResultMapData
                {
                    doctorCharge = doctor.DocFee, hospiCharge = doctor.HosFee, docNo = doctor.DocNo, hosID = doctor.HosId, date = request.date, time = request.time
                }
            });
        }

        public BaseResponse CompleteBooking(string token, string reference)
        {
            if (!Known(token))
                return Answer(token, null);
            if (reference == null || !_reservations.TryGetValue(reference, out var reservation) || reservation.Booked)
                return Fail("No open appointment with this reference");
            _reservations[reference] = reservation with { Booked = true };
            var start = TimeSpan.TryParse(reservation.Session.time, out var t) ? t : TimeSpan.Zero;
            return Answer(token, () => new ECSuccessCompleteBookingData
            {
                appointment = new ECSuccessCompleteBookingData.AppointmentData
                {
                    patientNo = reservation.Number,
                    givenTime = start.Add(TimeSpan.FromMinutes(AppTimeInterval * (reservation.Number - 1))).ToString(@"hh\:mm"),
                    refNo = reference
                }
            });
        }

        private static IEnumerable<Doctor> Find(string hosID, string specID, string docNo)
            => _doctors.Where(d => (string.IsNullOrEmpty(hosID) || d.HosId == hosID)
                && (string.IsNullOrEmpty(specID) || d.SpecID == specID)
                && (string.IsNullOrEmpty(docNo) || d.DocNo == docNo));

        private static string Key(string hosID, string docNo, string date, string time) => $"{hosID}|{docNo}|{date}|{time}";

        private static BaseResponse Answer(string token, Func<object> data)
        {
            if (!Known(token))
                return BaseResponse.GenerateResponse(new { message = "Invalid token" }, ResponseCode.UNAUTHORIZED, HttpStatusCode.Unauthorized);
            return BaseResponse.GenerateResponse(data(), ResponseCode.SUCCESS);
        }

        private static bool Known(string token) => token != null && _tokens.ContainsKey(token);

        private static BaseResponse Fail(string message)
            => BaseResponse.GenerateResponse(new { message }, ResponseCode.FAILED, HttpStatusCode.BadRequest);
    }
}

namespace EChannelling.Helpers.Requests
{
    public class ECGetDoctorListRequest
    {
        public string hosID { get; set; }
        public string specID { get; set; }
        public string date { get; set; }
        public string name { get; set; }
        public string page { get; set; }
        public string offset { get; set; }
    }

    public class ECGetSessionListRequest
    {
        public string hosID { get; set; }
        public string specID { get; set; }
        public string docNo { get; set; }
        public string date { get; set; }
        public string page { get; set; }
        public string offset { get; set; }
    }

    public class ECGetNextAppointmentRequest
    {
        public string hosID { get; set; }
        public string docNo { get; set; }
        public string date { get; set; }
        public string time { get; set; }
    }

    public class ECGetCurrentAppointmentRequest
    {
        public string hosID { get; set; }
        public string docNo { get; set; }
        public string date { get; set; }
        public string time { get; set; }
    }
}

namespace EChannelling.Helpers.Responses
{
    public class ECSuccessGetSpecializationData
    {
        public Dictionary<string, string> specialityMap { get; set; }
    }

    public class ECSuccessGetHospitalData
    {
        public Dictionary<string, string> hosMap { get; set; }
    }

    public class ECSucessDoctorListData
    {
        public Dictionary<string, DocData> resultMap { get; set; }

        public class DocData
        {
            public string docNo { get; set; }
            public string docName { get; set; }
            public string specID { get; set; }
            public string specName { get; set; }
            public string hosId { get; set; }
            public string hosName { get; set; }
        }
    }

    public class ECSuccessSessionData
    {
        public Dictionary<string, SessionData> result { get; set; }

        public class SessionData
        {
            public int appTimeInterval { get; set; }
            public double hosFee { get; set; }
            public string docName { get; set; }
            public string docNo { get; set; }
            public string docForeignFee { get; set; }
            public int nextNo { get; set; }
            public string hosId { get; set; }
            public string remarks { get; set; }
            public string vatDocCharge { get; set; }
            public double docFee { get; set; }
            public string hosName { get; set; }
            public string startTime { get; set; }
            public string vatHosCharge { get; set; }
            public double amount { get; set; }
            public string hosForeignFee { get; set; }
            public string vatDocForeignCharge { get; set; }
            public string specID { get; set; }
            public int maxPatient { get; set; }
            public string activePatient { get; set; }
            public string foreignAmount { get; set; }
            public string appDate { get; set; }
            public string vatHosForeignCharge { get; set; }
            public string appDay { get; set; }
        }
    }

    public class ECSuccessAppointmentData
    {
        public object resultMap { get; set; }
    }

    public class ECSuccessCurrentAppointmentData
    {
        public ResultMapData resultMap { get; set; }

        public class ResultMapData
        {
            public double doctorCharge { get; set; }
            public double hospiCharge { get; set; }
            public string docNo { get; set; }
            public string hosID { get; set; }
            public string date { get; set; }
            public string time { get; set; }
        }
    }

    public class ECSuccessCompleteBookingData
    {
        public AppointmentData appointment { get; set; }

        public class AppointmentData
        {
            public int patientNo { get; set; }
            public string givenTime { get; set; }
            public string refNo { get; set; }
        }
    }
}
