/*
 * Holds signature-policy settings: whether commitments and a policy are applied, the signer
 * commitment, and the policy data. Clone copies the flags and commitment as they are and clones
 * the policy data.
 */
using System;
using Org.Melrotor.MisaTo.NortaRio;
using Org.Melrotor.MisaTo.NortaRio.Configuration;
using Org.Melrotor.MisaTo.NortaRio.Revocation;

namespace Org.Melrotor.MisaTo.API_Firma
{
	[CustomSerializable]
	public class PolicyConfig : ICloneable
	{
		[CustomSerializable]
		public bool enableCommitment;

		[CustomSerializable]
		public bool enablePolicy;

		[CustomSerializable]
		private SignerCommitments _signerCommit;

		[CustomSerializable]
		private PolicyData _policyData;

		public SignerCommitments signerCommit
		{
			get
			{
				return _signerCommit;
			}
			set
			{
				_signerCommit = value;
			}
		}

		/// <summary>
		/// Creates an empty PolicyData on the first read when none is set, including after a null
		/// assignment, so reading this never yields null.
		/// </summary>
		public PolicyData policyData
		{
			get
			{
				if (_policyData == null)
				{
					_policyData = new PolicyData();
				}
				return _policyData;
			}
			set
			{
				_policyData = value;
			}
		}

		object ICloneable.Clone()
		{
			return Clone();
		}

		public PolicyConfig Clone()
		{
			return Clone(recursive: false);
		}

		private PolicyConfig Clone(bool recursive)
		{
			// Reading policyData here creates it on the source if it is missing, so the copy
			// always gets a cloned instance.
			return new PolicyConfig
			{
				enableCommitment = enableCommitment,
				enablePolicy = enablePolicy,
				signerCommit = signerCommit,
				policyData = policyData.Clone(recursive: false)
			};
		}

		internal void SetDefaultValues()
		{
			enableCommitment = false;
			enablePolicy = false;
			signerCommit = default(SignerCommitments);
			policyData = new PolicyData();
		}

		public void Fix()
		{
		}
	}
}
