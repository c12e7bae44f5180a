using System;
using System.Collections.Generic;

namespace Welririx.Core
{
	/// <summary>
	/// Outcome of an operation. Results are added together with +, which keeps every entry, so
	/// a chain of calls succeeds only while none of its entries is a failure.
	/// </summary>
	[Serializable]
	public class Result
	{
		public const long NoDataFoundCode = 100;

		private readonly List<Result> _entries = new List<Result>();

		public long Code { get; private set; }
		public ResultSeverity Severity { get; private set; }
		public string Description { get; private set; }
		public Exception Exception { get; private set; }

		public Result(long code, ResultSeverity severity, string message)
			: this(code, severity, message, null)
		{
		}

		public Result(long code, ResultSeverity severity, Exception exception)
			: this(code, severity, exception == null ? "" : exception.Message, exception)
		{
		}

		public Result(long code, ResultSeverity severity, string message, Exception exception)
		{
			Code = code;
			Severity = severity;
			Description = message ?? "";
			Exception = exception;
			_entries.Add(this);
		}

		public static Result Success
		{
			get { return new Result(0, ResultSeverity.Debug, ""); }
		}

		public static Result NoDataFound
		{
			get { return new Result(NoDataFoundCode, ResultSeverity.Info, "No data found"); }
		}

		public bool IsSuccess
		{
			get { return _entries.TrueForAll(e => e.Severity < ResultSeverity.Recoverable); }
		}

		public bool IsNoDataFound
		{
			get { return _entries.Exists(e => e.Code == NoDataFoundCode); }
		}

		/// <summary>The messages of the failed entries, or of all entries when none failed.</summary>
		public string Message
		{
			get
			{
				List<string> lines = new List<string>();
				foreach (Result e in _entries)
					if (e.Description.Length > 0 && (IsSuccess || e.Severity >= ResultSeverity.Recoverable))
						lines.Add(e.Description);
				return string.Join(Environment.NewLine, lines);
			}
		}

		/// <summary>The entries in order; a failed result's first entry is its first failure.</summary>
		public Result this[int index]
		{
			get
			{
				List<Result> ordered = _entries.FindAll(e => e.Severity >= ResultSeverity.Recoverable);
				ordered.AddRange(_entries.FindAll(e => e.Severity < ResultSeverity.Recoverable));
				return ordered[index];
			}
		}

		public int Count
		{
			get { return _entries.Count; }
		}

		public static Result operator +(Result left, Result right)
		{
			if (left == null) return right;
			if (right == null) return left;
			Result sum = new Result(left.Code, left.Severity, left.Description, left.Exception);
			sum._entries.Clear();
			sum._entries.AddRange(left._entries);
			sum._entries.AddRange(right._entries);
			Result first = sum[0];
			sum.Code = first.Code;
			sum.Severity = first.Severity;
			sum.Description = first.Description;
			sum.Exception = first.Exception;
			return sum;
		}

		public override string ToString()
		{
			return Message;
		}
	}
}
