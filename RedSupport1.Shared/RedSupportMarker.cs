using System;
using RedSupport1.Shared.StandardEnums;

namespace RedSupport1.Shared
{
    /// <summary>
    /// Class attribute to identify the category of code it applies to
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
    public class RedSupportMarker : Attribute
    {
        private string projectName;
        /// <summary>
        /// Gets or sets the name of the project to which the tagged code applies
        /// </summary>
        /// <value>The name of the project.</value>
        public string ProjectName
        {
            get { return projectName; }
            set { this.projectName = value; }
        }

        private string componentName;
        /// <summary>
        /// Gets or sets the name of the tagged component
        /// </summary>
        /// <value>The name of the component.</value>
        public string ComponentName
        {
            get { return componentName; }
            set { this.componentName = value; }
        }

        /// <summary>
        /// Stays None until set, so unmarked code and code marked without a class read the same.
        /// </summary>
        private ComponentClass componentClass = ComponentClass.None;
        /// <summary>
        /// Gets or sets the component class (such as GUI, WebSite, etc)
        /// </summary>
        public ComponentClass ComponentClass
        {
            get { return componentClass; }
            set { this.componentClass = value; }
        }

        private string storyRef;
        /// <summary>
        /// Gets or sets individual story or work item ref for tagged code component
        /// </summary>
        public string StoryRef
        {
            get { return storyRef; }
            set { this.storyRef = value; }
        }

        /// <summary>
        /// Stored exactly as given. Nothing here splits the list or removes duplicates.
        /// </summary>
        private string authors;
        /// <summary>
        /// Gets or sets semi-colon separated "contribution-code:name email@address;" minimize changes after assignment, duplicates expected.
        /// </summary>
        public string Authors
        {
            get { return authors; }
            set { this.authors = value; }
        }

        /// <summary>
        /// A null version means the marker applies to an individual story rather than a versioned
        /// component.
        /// </summary>
        private string componentVersion;
        /// <summary>
        /// Gets or sets component version for in-place updates reassignments; (null)=individual story
        /// </summary>
        public string ComponentVersion
        {
            get { return componentVersion; }
            set { this.componentVersion = value; }
        }

    }
}
